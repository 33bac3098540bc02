/*
 * Opens a URL by calling a static method on an Android Java class, reached through one lazily
 * created instance.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform {
	public class WebView {
		private static WebView instance;
		private static AndroidJavaClass javaClass;
		public static WebView Instance
		{
			get 
			{	
				if (instance == null) {
					instance = new WebView();
				}
				return instance;
			}
		}
		
		private WebView() {
			Init ();
		}

		private static void Init() {
			// Skips repeat lookups because the Java class handle is static and shared.
			if (javaClass != null) {
				return;
			}
			javaClass = new AndroidJavaClass("unity.pfplugins.com.webview.WebViewDelegate");
		}

		public void OpenUrl(string url) {
			// Relies on the constructor having run Init, so call this through Instance.
			javaClass.CallStatic ("OpenUrl", new object[] { url });
		}
	}
}

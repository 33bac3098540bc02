/*
 * Collects request parameters. Each value is cleaned once and kept in three forms: a WWWForm that
 * is posted, a name-to-value dictionary, and an ampersand-joined string used for logging.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garmerel.Server
{
	public class Query
	{
		public string method;
		public string platform;

		private readonly WWWForm _form;
		private readonly Dictionary<string, string> _dict;
		/// <summary>
		/// Accumulates name=value&amp; for every Add, so it always ends with &amp; once any field
		/// exists.
		/// </summary>
		private string _query;

		public Query()
		{
			this._form = new WWWForm();
			this._dict = new Dictionary<string, string>();
			this._query = string.Empty;
		}

		/// <summary>
		/// Null becomes empty, %22 becomes a quote and &amp; becomes %26, and spaces, line breaks
		/// and apostrophes are removed; a b&amp;c is stored as ab%26c. A repeated name makes
		/// Dictionary.Add throw.
		/// </summary>
		public void Add(string name, string value)
		{
			if (value == null)
			{
				value = string.Empty;
			}
			value = value.Replace("%22", "\"");
			value = value.Replace("&", "%26");
			value = value.Replace(" ", string.Empty);
			value = value.Replace("\n", string.Empty);
			value = value.Replace("\r", string.Empty);
			value = value.Replace("'", string.Empty);

			this._form.AddField(name, value);
			this._dict.Add(name, value);
			this._query += name + "=" + value + "&";
		}

		public WWWForm GetForm()
		{
			return this._form;
		}

		public Dictionary<string, string> GetDict()
		{
			return this._dict;
		}

		/// <summary>
		/// Drops the trailing &amp; left by Add. With fields a=1 and b=2 this returns ?a=1&amp;b=2,
		/// and with no fields it returns just ?.
		/// </summary>
		public string GetString()
		{
			string result = "?";
			if (!string.IsNullOrEmpty(this._query))
			{
				result += this._query.Remove(this._query.Length - 1, 1);
			}
			return result;
		}
	}
}

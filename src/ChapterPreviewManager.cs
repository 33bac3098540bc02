using System;
using UI;

/// <summary>
/// Shows a chapter's preview over the map the first time the player enters the chapter; the
/// player's save keeps which chapters were previewed.
/// </summary>
public class ChapterPreviewManager
{
    private const string PREVIEW_PATH = "GUI/ChapterPreview";

    /// <summary>
    /// True from TryToShow until the preview is closed.
    /// </summary>
    public bool isOpen;
    /// <summary>
    /// Runs once, when the preview has closed.
    /// </summary>
    public Action onFinish;

    /// <summary>
    /// The preview (GUI/ChapterPreview + chapter id) opens once the map has opened; a tap on the
    /// curtain or Back closes it. A chapter already previewed shows nothing.
    /// </summary>
    public void TryToShow(int chapter, MapGUIManager manager)
    {
        if (isOpen || Main.Instance.player.Model.chapterPreviewShownList.Contains(chapter))
            return;

        isOpen = true;
        manager.OnOpen += () =>
        {
            // A chapter without a preview prefab counts as previewed.
            if (Main.Instance.Prefabs.GetGui(PREVIEW_PATH + chapter) == null)
            {
                Finish(chapter);
                return;
            }
            var panel = manager.OpenPanel<BasePanel>(PREVIEW_PATH + chapter, true, true, true, true);
            panel.OnClose += () => Finish(chapter);
        };
    }

    private void Finish(int chapter)
    {
        isOpen = false;
        Main.Instance.player.SaveChapterPreviewShown(chapter);

        var callback = onFinish;
        onFinish = null;
        if (callback != null)
            callback();
    }
}

/*
 * Offers word completion in a SyntaxEditor from three sources: StringTable keywords, words from
 * the uP source, and key/value snippets from it. A session is built from case-insensitive prefix
 * matches and opens only if something matched. Text changes made through the active view trigger
 * it once the current word has three or more characters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

internal sealed class SyntaxCompletionProvider : CompletionProviderBase, IEditorDocumentTextChangeEventSink
{
 private readonly uP wordSource;
 private IconImageProvider keywordImage;
 private IconImageProvider wordImage;
 private IconImageProvider snippetImage;

 public SyntaxCompletionProvider(uP wordSource, float scale)
 {
  // A null source fails here at construction rather than on the first completion request.
  this.wordSource = wordSource ?? throw new ArgumentNullException(StringLookup.o(-85503913));
  this.keywordImage = new IconImageProvider(StringLookup.o(-85503960), scale);
  this.wordImage = new IconImageProvider(StringLookup.o(-85503988), scale);
  this.snippetImage = new IconImageProvider(StringLookup.o(-85503983), scale);
 }

 public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
 {
  string currentWord = view.GetCurrentWordText();
  CompletionSession completionSession = new CompletionSession();
  completionSession.CanCommitWithoutPopup = canCommitWithoutPopup;

  foreach (string text in StringTable.Strings)
  {
   // An empty current word matches every entry, since StartsWith with an empty string returns
   // true.
   if (text.StartsWith(currentWord, StringComparison.OrdinalIgnoreCase))
   {
    completionSession.Items.Add(new CompletionItem(text, this.keywordImage, null));
   }
  }

  foreach (string text in this.wordSource.uP7fo())
  {
   if (text.StartsWith(currentWord, StringComparison.OrdinalIgnoreCase))
   {
    completionSession.Items.Add(new CompletionItem(text, this.wordImage, null));
   }
  }

  foreach (KeyValuePair<string, string> keyValuePair in this.wordSource.uP7fo())
  {
   if (keyValuePair.Key.StartsWith(currentWord, StringComparison.OrdinalIgnoreCase))
   {
    // The snippet's key is the matched item text, and its value becomes the item's description
    // content.
    completionSession.Items.Add(new CompletionItem(keyValuePair.Key, this.snippetImage, new PlainTextContentProvider(keyValuePair.Value)));
   }
  }

  // With no matches nothing opens, and false tells the caller no session started.
  if (completionSession.Items.Count > 0)
  {
   view.Scroller.ScrollToCaret();
   completionSession.SortItems();
   completionSession.Open(view);
   return true;
  }

  return false;
 }

 void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(
  SyntaxEditor sender,
  EditorSnapshotChangedEventArgs e)
 {
  this.OnDocumentTextChanged(sender, e);
 }

 void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(
  SyntaxEditor sender,
  EditorSnapshotChangingEventArgs e)
 {
  this.OnDocumentTextChanging(sender, e);
 }

 protected void OnDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
 {
  if (editor == null || e == null || e.TextChange == null || e.TextChange.Source != (object)editor.ActiveView)
  {
   return;
  }

  string currentWordText = editor.ActiveView.GetCurrentWordText();

  // Short words don't trigger completion: "ab" is ignored, while "abc" requests a session.
  if (currentWordText == null || currentWordText.Length <= 2)
  {
   return;
  }

  // Passes false for canCommitWithoutPopup, so typing alone never commits an item without the list
  // showing.
  this.RequestSession(editor.ActiveView, false);
 }

 protected void OnDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
 {
 }

 private sealed class IconImageProvider : IImageSourceProvider
 {
  private string resourceName;
  private float scale;

  public IconImageProvider(string resourceName, float scale)
  {
   this.resourceName = resourceName;
   this.scale = scale;
  }

  /// <summary>
  /// Builds a new Image on each call and leaves the stream open, which Image.FromStream needs for
  /// the image's lifetime.
  /// </summary>
  public Image GetImageSource()
  {
   return Image.FromStream(ImageListLoader.OpenImageStream(this.resourceName, this.scale));
  }
 }
}

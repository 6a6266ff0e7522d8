/*
 * Trims C# completion lists when a session opens. Items with no tag, or tagged as variables,
 * parameters, types, namespaces or code snippets, are dropped, as are type members whose names are
 * in a fixed list. Other items stay. Filters are then cleared and the remaining items sorted.
 */
using System;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet.Resolution;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;

public sealed class FilteringCompletionProvider : CSharpCompletionProvider
{
 /// <summary>
 /// Matched through Array.IndexOf, so a member name must equal an entry exactly, case included.
 /// </summary>
 private static readonly string[] hiddenMemberNames = new string[]
 {
  StringLookup.o(-85471149),
  StringLookup.o(-85471175),
  StringLookup.o(-85471225),
  StringLookup.o(-85471215),
  StringLookup.o(-85471005),
  StringLookup.o(-85471027),
  StringLookup.o(-85471038),
  StringLookup.o(-85471021),
  StringLookup.o(-85471050),
  StringLookup.o(-85471099),
  StringLookup.o(-85470859),
  StringLookup.o(-85470897),
  StringLookup.o(-85470911),
  StringLookup.o(-85470932),
  StringLookup.o(-85470973),
  StringLookup.o(-85470953),
  StringLookup.o(-85470741),
  StringLookup.o(-85471072),
  StringLookup.o(-85460662),
  StringLookup.o(-85471080),
  StringLookup.o(-85470875),
  StringLookup.o(-85470917),
  StringLookup.o(-85470721)
 };

 public FilteringCompletionProvider()
 {
 }

 protected override bool OnSessionOpening(ICompletionSession session)
 {
  if (session == null)
  {
   throw new ArgumentNullException(StringLookup.o(-85471138));
  }

  // Walks backwards so that removing an item doesn't shift the indexes still to be visited.
  for (int index = session.Items.Count - 1; index >= 0; --index)
  {
   object tag = session.Items[index].Tag;
   if (tag == null || tag is IVariableResolverResult || tag is IParameterResolverResult || tag is ITypeResolverResult || tag is INamespaceResolverResult || tag is ICodeSnippetMetadata)
   {
    session.Items.RemoveAt(index);
   }
   else
   {
    ITypeMemberResolverResult member = tag as ITypeMemberResolverResult;
    if (member != null && member.Name != null && Array.IndexOf(hiddenMemberNames, member.Name) >= 0)
    {
     session.Items.RemoveAt(index);
    }
   }
  }

  session.Filters.Clear();
  session.SortItems();
  return true;
 }
}

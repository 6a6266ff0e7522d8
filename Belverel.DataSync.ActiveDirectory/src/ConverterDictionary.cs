/*
 * A lookup from parser name to one parser instance per name, filled in the constructor with 23
 * entries. Keys come from nameof, so each equals the parser's class name, which is the same form
 * AttributeInfo.ValueConverter stores. The default string comparer is used, so a lookup must match
 * case exactly, and a name not listed has no parser here.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using Belverel.DataSync.ActiveDirectory.Parsers;
using System.Collections.Generic;

namespace Belverel.DataSync.ActiveDirectory
{
    internal class ConverterDictionary : Dictionary<string, IActiveDirectoryValueParser>
    {
        /// <summary>
        /// Each new dictionary creates its own parser instances. Add throws ArgumentException on a
        /// repeated key, so every name must appear once.
        /// </summary>
        public ConverterDictionary()
        {
            Add(nameof(DefaultValueParser), new DefaultValueParser());
            Add(nameof(DateTimeParser), new DateTimeParser());
            Add(nameof(ReadOnlyDateTimeParser), new ReadOnlyDateTimeParser());
            Add(nameof(FileTimeValueParser), new FileTimeValueParser());
            Add(nameof(ReadOnlyFileTimeValueParser), new ReadOnlyFileTimeValueParser());
            Add(nameof(GuidValueParser), new GuidValueParser());
            Add(nameof(SidValueParser), new SidValueParser());
            Add(nameof(UACDisabledParser), new UACDisabledParser());
            Add(nameof(UACLockedParser), new UACLockedParser());
            Add(nameof(UACPasswordExpiredParser), new UACPasswordExpiredParser());
            Add(nameof(UACPasswordDoesNotExpireParser), new UACPasswordDoesNotExpireParser());
            Add(nameof(OUParser), new OUParser());
            Add(nameof(ManagerCNParser), new ManagerCNParser());
            Add(nameof(ManagerSAMAccountNameParser), new ManagerSAMAccountNameParser());
            Add(nameof(ManagerEmailParser), new ManagerEmailParser());
            Add(nameof(ManagerEmployeeIDParser), new ManagerEmployeeIDParser());
            Add(nameof(GroupNameParser), new GroupNameParser());
            Add(nameof(MemberParser), new MemberParser());
            Add(nameof(PrimaryGroupComputerParser), new PrimaryGroupComputerParser());
            Add(nameof(PrimaryGroupDomainControllerParser), new PrimaryGroupDomainControllerParser());
            Add(nameof(SetPasswordValueParser), new SetPasswordValueParser());
            Add(nameof(PasswordLastSetValueParser), new PasswordLastSetValueParser());
            Add(nameof(AccountExpiresValueParser), new AccountExpiresValueParser());
        }
    }
}

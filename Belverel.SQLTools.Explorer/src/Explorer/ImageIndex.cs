/*
 * Assigns each name an explicit integer from 0 to 48, with no gaps or repeats. Because every value
 * is fixed, adding or reordering members renumbers nothing. Anything indexed by these numbers must
 * therefore stay aligned with them position for position, and new members should continue from 49.
 */
using System;

namespace Belverel.SQLTools.Explorer
{
    public enum ImageIndex
    {
        Servers = 0,
        Server = 1,
        ServerConnected = 2,
        ServerDisconnected = 3,
        Database = 4,
        Folder = 5,
        Table = 6,
        Procedure = 7,
        View = 8,
        Column = 9,
        User = 10,
        Type = 11,
        Keyword = 12,
        Index = 13,
        Connect = 14,
        New = 15,
        Check = 16,
        Execute = 17,
        Refresh = 18,
        Script = 19,
        Grid = 20,
        FolderOpen = 21,
        FolderClosed = 22,
        Save = 23,
        Cut = 24,
        Copy = 25,
        Paste = 26,
        About = 27,
        Help = 28,
        File = 29,
        Harddisk = 30,
        Delete = 31,
        NewTable = 32,
        NewDatabase = 33,
        BackupDatabase = 34,
        Logins = 35,
        Users = 36,
        QueryDesign = 37,
        SeverRemove = 38,
        Indexes = 39,
        ForeignKeys = 40,
        CheckConstraints = 41,
        OpenTable = 42,
        Script2 = 43,
        Differences = 44,
        ArrowDown = 45,
        ArrowUp = 46,
        Print = 47,
        PrintPreview = 48
    }
}

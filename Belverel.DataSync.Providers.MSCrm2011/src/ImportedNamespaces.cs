// MSCrmDataSourceReader.cs imports Belverel.DataSync.Providers.UI.Wizard and MSCrmListMemberDataSourceWriter.cs
// imports Belverel.DataSync.Serializer; neither file uses a type of them and no assembly here declares them.
namespace Belverel.DataSync.Providers.UI.Wizard { }
namespace Belverel.DataSync.Serializer { }

namespace Belverel.DataSync.Providers.AmazonS3
{
    /// <summary>
    /// The AWS regions the S3 and SimpleDB providers offer; AmazonS3DataSourceReader.GetRegion maps each to its SDK
    /// endpoint.
    /// </summary>
    public enum AmazonS3Region
    {
        APNortheast1,
        APNortheast2,
        APNortheast3,
        APSoutheast1,
        APSoutheast2,
        APSouth1,
        CNNorth1,
        CACentral1,
        MESouth1,
        EUCentral1,
        EUNorth1,
        EUWest1,
        EUWest2,
        EUWest3,
        SAEast1,
        USEast1,
        USEast2,
        USGovCloudWest1,
        USGovCloudEast1,
        USWest1,
        USWest2
    }
}

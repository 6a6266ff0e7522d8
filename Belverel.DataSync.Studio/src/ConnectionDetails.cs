/*
 * Holds a version pair, a display name and an endpoint URI.
 */
using System;

internal sealed class ConnectionDetails
{
    public int MajorVersion { get; set; }
    public int MinorVersion { get; set; }
    public string DisplayName { get; set; }
    public Uri Endpoint { get; set; }
}

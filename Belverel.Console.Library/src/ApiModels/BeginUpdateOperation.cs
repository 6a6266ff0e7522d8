/*
 * Empty request and response messages for an update operation; only their serializer names carry
 * meaning.
 */
using Belverel.DataSync.Serializers;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("UpdateOperationRequest", "")]
    public class UpdateOperationRequest
    {
    }

    [SupportsXsDynamicSerializer("UpdateOperationResponse", "")]
    public class UpdateOperationResponse
    {
    }
}

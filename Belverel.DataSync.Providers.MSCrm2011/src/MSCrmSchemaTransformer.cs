using Microsoft.Xrm.Sdk.Metadata;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Reads attribute metadata the way the readers and writers name it.
    /// </summary>
    public static class MSCrmSchemaTransformer
    {
        /// <summary>
        /// The attribute a derived column (e.g. a lookup's or option set's "…name" column) belongs
        /// to; null for a plain attribute.
        /// </summary>
        public static string AttributeOf(AttributeMetadata metadata) => metadata?.AttributeOf;

        /// <summary>
        /// The lower-case type name the writers switch on: the attribute type, "primarykey" for the
        /// entity's id, "multiselectpicklist" and "image" for those virtual types.
        /// </summary>
        public static string AttributeTypeName(AttributeMetadata metadata)
        {
            if (metadata == null)
                return null;

            if (metadata.IsPrimaryId == true && metadata.AttributeType == AttributeTypeCode.Uniqueidentifier)
                return "primarykey";

            if (metadata is MultiSelectPicklistAttributeMetadata || metadata.AttributeTypeName?.Value == "MultiSelectPicklistType")
                return "multiselectpicklist";

            if (metadata is ImageAttributeMetadata || metadata.AttributeTypeName?.Value == "ImageType")
                return "image";

            return metadata.AttributeType?.ToString().ToLowerInvariant();
        }
    }
}

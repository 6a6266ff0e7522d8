/*
 * Holds the designer settings for an S3 upload step and builds its editor layout. The properties,
 * defaults and GetLayout groups match S3DownloadFileStepHandlerData, with three differences:
 * ToFileName starts as *.*, the group descriptions speak of uploading, and several Designer
 * attributes also carry Span5 with a horizontal layout. Recursive and Overwrite are booleans kept
 * as strings produced by BooleanHelper.GetBoolString.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Util;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.IO;


namespace Belverel.Console.Handlers
{
    public class S3UploadFileStepHandlerData : IStepDataLayout
    {
        /// <summary>
        /// The Span5 given in these attributes is set independently of the Span3 that GetLayout
        /// gives the credential controls.
        /// </summary>
        [Designer(ControlType = DesignerControlType.String, Description = "AWS Region", RequiredField = true, Span = DesignerLayoutSpanEnum.Span5, Layout = DesignerLayoutStyle.Horizontal)]
        public string AWSRegion { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "IAM Access Key ID", RequiredField = true, Span = DesignerLayoutSpanEnum.Span5, Layout = DesignerLayoutStyle.Horizontal)]
        public string AWSAccessKeyID { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "IAM Secret Access Key", RequiredField = true)]
        public string AWSSecretAccessKey { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "AWS S3 Bucket Name", RequiredField = true, Span = DesignerLayoutSpanEnum.Span5, Layout = DesignerLayoutStyle.Horizontal)]
        public string BucketName { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "AWS S3 Bucket Prefix Name", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5, Layout = DesignerLayoutStyle.Horizontal)]
        public string Prefix { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "From Filename", RequiredField = true)]
        public string FromFileName { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "To Filename", RequiredField = true)]
        public string ToFileName { get; set; }

        [Designer(ControlType = DesignerControlType.Boolean, Description = "Include sub folders")]
        public string Recursive { get; set; }

        [Designer(ControlType = DesignerControlType.Boolean, Description = "Overwrite")]
        public string Overwrite { get; set; }

        /// <summary>
        /// A new step starts with Overwrite on, Recursive off, the region and key fields preset to
        /// the double-brace strings below, and ToFileName set to *.*, which contains the *
        /// wildcard.
        /// </summary>
        public S3UploadFileStepHandlerData()
        {
            AWSRegion = "{{AWSRegion}}";
            AWSAccessKeyID = "{{IAMAccessKeyID}}";
            AWSSecretAccessKey = "{{IAMSecretAccessKey}}";
            ToFileName = "*.*";
            Overwrite = BooleanHelper.GetBoolString(true);
            Recursive = BooleanHelper.GetBoolString(false);
        }

        /// <summary>
        /// Returns two groups. Credentials has one row holding the region, key ID and secret, each
        /// at Span3. Configuration stacks a row with the bucket and prefix at Span5 (the prefix
        /// marked optional), then one row each for the source and destination names, then the two
        /// Span2 switches. Each control shows the current value of its property.
        /// </summary>
        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            var authorizationControls = DynamicLayoutRow.FromControls(new DynamicLayoutControl("AWSRegion", AWSRegion)
            {
                Description = "AWS Region",
                Span = DesignerLayoutSpanEnum.Span3
            },
            new DynamicLayoutControl("AWSAccessKeyID", AWSAccessKeyID)
            {
                Description = "IAM Access Key ID",
                Span = DesignerLayoutSpanEnum.Span3
            },
            new DynamicLayoutControl("AWSSecretAccessKey", AWSSecretAccessKey)
            {
                Description = "IAM Secret Access Key",
                Span = DesignerLayoutSpanEnum.Span3
            });

            var containerControls = DynamicLayoutRow.FromControls(new DynamicLayoutControl("BucketName", BucketName)
            {
                Description = "AWS S3 Bucket Name",
                Span = DesignerLayoutSpanEnum.Span5
            },
            new DynamicLayoutControl("Prefix", Prefix)
            {
                Description = "AWS S3 Bucket Prefix Name",
                RequiredField = false,
                Span = DesignerLayoutSpanEnum.Span5
            });

            var sourceFile = DynamicLayoutRow.FromControls(new DynamicLayoutControl("FromFileName", FromFileName)
            {
                Description = "From Filename"
            });

            var destinationFile = DynamicLayoutRow.FromControls(new DynamicLayoutControl("ToFileName", ToFileName)
            {
                Description = "To Filename"
            });

            // Recursive and Overwrite are set to Boolean controls explicitly here, matching the
            // control type in their Designer attributes.
            var optionControls = DynamicLayoutRow.FromControls(new DynamicLayoutControl("Recursive", Recursive)
            {
                Description = "Include sub folders",
                ControlType = DesignerControlType.Boolean,
                Span = DesignerLayoutSpanEnum.Span2
            },
            new DynamicLayoutControl("Overwrite", Overwrite)
            {
                Description = "Overwrite",
                ControlType = DesignerControlType.Boolean,
                Span = DesignerLayoutSpanEnum.Span2
            });

            return new DynamicLayoutGroupList(
                new DynamicLayoutGroup(authorizationControls)
                {
                    Title = "Credentials",
                    Description = "Upload File(s) to AWS S3 Storage"
                },
                new DynamicLayoutGroup(containerControls, sourceFile, destinationFile, optionControls)
                {
                    Title = "Configuration",
                    Description = "Upload File(s) to AWS S3 Storage"
                }
            );
        }
    }
}

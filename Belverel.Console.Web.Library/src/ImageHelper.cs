/*
 * Supplies fixed root-relative image paths under /Content/Parts for user types, sub-script
 * statuses, project statuses and flag levels. Every property is a read-only getter that returns a
 * string literal, so there is no shared state and no call order to follow, and callers use the
 * returned path as an image source.
 */
namespace Belverel.Console.Web.Library
{
    public static class ImageHelper
    {
        // User Type Images
        public static string UserImage { get { return "/Content/Parts/user.png"; } }
        public static string AdminImage { get { return "/Content/Parts/admin.png"; } }
        public static string AnonymousImage { get { return "/Content/Parts/anonymous.png"; } }


        // SubScript Status Images
        public static string OkImage { get { return "/Content/Parts/tick.jpg"; } }
        public static string SkippedImage { get { return "/Content/Parts/skipped.jpg"; } }
        public static string DisabledImage { get { return "/Content/Parts/disabled-skipped.jpg"; } }
        public static string AbortImage { get { return "/Content/Parts/abortted.jpg"; } }
        public static string NeverRunImage { get { return "/Content/Parts/neverRun.jpg"; } }
        public static string RunningImage { get { return "/Content/Parts/running2.gif"; } }
        public static string NotOkImage { get { return "/Content/Parts/error.jpg"; } }

        // Project Status Images 
        public static string ProjectOkImage { get { return "/Content/Parts/large-tick.jpg"; } }
        public static string ProjectNeverRunImage { get { return "/Content/Parts/large-neverRun.jpg"; } }
        public static string ProjectRunningImage { get { return "/Content/Parts/running2b.gif"; } }
        public static string ProjectAbortImage { get { return "/Content/Parts/large-abort.jpg"; } }
        public static string ProjectNotOkImage { get { return "/Content/Parts/large-error.jpg"; } }

        // Flag status Images 
        public static string Flag0 { get { return "/Content/Parts/flag0.jpg"; } }
        public static string Flag1 { get { return "/Content/Parts/flag1.jpg"; } }
        public static string Flag2 { get { return "/Content/Parts/flag2.jpg"; } }
        public static string Flag3 { get { return "/Content/Parts/flag3.jpg"; } }
    }
}

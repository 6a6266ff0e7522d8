namespace Belverel.SQLTools.Explorer {

    internal class Security {
        internal Security() : base() {
        }
    }
}

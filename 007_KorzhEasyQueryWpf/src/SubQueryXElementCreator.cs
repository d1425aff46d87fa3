/*
 * A factory that, once registered with XElement.Register, lets XElement.Create("SubQuery") build
 * SubQueryXElement controls.
 */
namespace Korzh.EasyQuery.Wpf {
    class SubQueryXElementCreator : IXElementCreator {
        public string TagName {
            get {
                return "SubQuery";
            }
        }

        public XElement Create() {
            return new SubQueryXElement();
        }
    }
}

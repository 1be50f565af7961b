/*
 * An attribute class whose only data are three string properties and one bool flag, each settable
 * as a named attribute argument.
 */
namespace GartaNix
{

    public class LoopDummyMethodInfo : System.Attribute
    {
        public LoopDummyMethodInfo()
        {
        }

        public string DummyArgs { get; set; }

        public string DummyBody { get; set; }

        public string DummyReturnType { get; set; }

        public bool IsHidden { get; set; }

    }

}

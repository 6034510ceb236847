/*
 * Supplies fixed identifier strings for program versions as static read-only properties. Each
 * getter returns the same literal on every call, and nothing is computed or stored.
 */
namespace EvveTra.Studio.Model
{
    public class Enumeration
    {
        /// <summary>
        /// GUIDs used for program versions
        /// </summary>
        public class ProgramVersion
        {
            public static string Production
            {
                get
                {
                    return "7c254ed7-f515-41e8-ae4b-ebd1038bfd3e";
                }
            }

            public static string Factory
            {
                get
                {
                    return "515436f1-a03d-4761-9593-36e44b199dcf";
                }
            }

            public static string QuarivioInternal
            {
                get
                {
                    return "50f28286-2ca9-4fde-89ac-314c5b5624fb";
                }
            }

            public static string TestAcceptance
            {
                get
                {
                    return "5cadbae9-f857-46f4-8983-1874c72c1a0a";
                }
            }
        }
    }
}

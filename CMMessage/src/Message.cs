/*
 * Holds compile-time string constants for the program's name, title, About text and two registry
 * key names; as const values, they are copied into every assembly that references them, so a
 * change needs those assemblies rebuilt.
 */
namespace CMMessage
{
    public class Message
    {
        public const string PROGRAM_NAME        = "VTS Manager";
        public const string COMPANY_NAME        = "Selnonor Technologies, Inc.";
        public const string ABOUT_PROGRAM_INFO  = "VTS Manager Version 2.1.2";
        public const string ABOUT_PROGRAM_COPY  = "Copyright © 2008 Selnonor Technologies, Inc.";
        public const string ABOUT_CONNECT_ADDR  = "http://www.selnonor.example";
    	public const string ABOUT_TITLE         = "About VTS Manager";
        public const string ABOUT_LINK_TITLE    = "Selnonor Technologies, Inc.";
    	public const string PROGRAM_TITLE       = "SELNONOR VTS Manager - Selnonor Technologies, Inc.";
        /// <summary>
        /// Both registry names hold no path separators, so any caller must join them into a key
        /// path itself.
        /// </summary>
        public const string REGISTRY_SUB_KEY    = "VTSManager";
        public const string REGISTRY_KEY        = "SELNONOR";
    }
}

namespace UI_Engine.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class XmlResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("UI_Engine.Properties.XmlResources", typeof(XmlResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string addComment { get { return ResourceManager.GetString("addComment"); } }
        internal static string cancel { get { return ResourceManager.GetString("cancel"); } }
        internal static string editComment { get { return ResourceManager.GetString("editComment"); } }
        internal static string errLoadConfig { get { return ResourceManager.GetString("errLoadConfig"); } }
        internal static string errMsgDevice { get { return ResourceManager.GetString("errMsgDevice"); } }
        internal static string ok { get { return ResourceManager.GetString("ok"); } }
        internal static string resetConfirmation { get { return ResourceManager.GetString("resetConfirmation"); } }
    }
}

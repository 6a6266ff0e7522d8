namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// Levels of the template tree: root, server kind, object kind, language, template file.
    /// </summary>
    public enum TemplateNodeType
    {
        Root,
        Server,
        Object,
        Language,
        Template
    }
}

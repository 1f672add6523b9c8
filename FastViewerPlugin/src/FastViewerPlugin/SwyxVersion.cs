/*
 * Recognised server major versions, with Unknown as the zero default.
 */
namespace FastViewerPlugin
{
    public enum SwyxVersion
    {
        Unknown,
        Version6,
        Version7,
        Version8,
        Version9
    }
}

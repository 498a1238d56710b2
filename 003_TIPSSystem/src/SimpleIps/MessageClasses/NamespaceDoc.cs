namespace TIPSSystem.SimpleIps.MessageClasses
{
    /// <summary>
    /// Places the namespace that SimpleIPS files import; the message classes are in
    /// TIPSSystem.SimpleIps.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}

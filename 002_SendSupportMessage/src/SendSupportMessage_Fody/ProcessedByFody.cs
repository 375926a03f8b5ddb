/*
 * Holds two internal version-string constants and contains no behaviour.
 */
namespace SendSupportMessage_Fody
{
    internal class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.1.0";
        internal const string Costura = "4.1.0.0";
    }
}

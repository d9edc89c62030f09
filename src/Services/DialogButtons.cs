/*
 * Bit flags, so buttons combine; for example, Yes | No = 12.
 */
namespace Website.Client.Services
{
    [Flags]
    public enum DialogButtons
    {
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8
    }
}

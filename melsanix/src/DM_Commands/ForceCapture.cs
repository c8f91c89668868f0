/*
 * An empty command type: it has no fields, so carries no data.
 */
namespace melsanix.DM_Commands
{
    public class ForceCapture
    {
    }
}

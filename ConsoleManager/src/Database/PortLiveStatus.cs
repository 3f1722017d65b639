/*
 * Defines a three-valued port status: NONE (value 0, the default), SUCCESS or FAIL.
 */
using System.Windows.Forms;
namespace ConsoleManager.Database
{
    public enum PortLiveStatus
    {
        NONE,
        SUCCESS,
        FAIL
    }
}

/*
 * Raised by the device view when the settings (CMSystem statics) must be written to the registry.
 */
namespace CMControl
{
	public delegate void SaveRegistryEventHandler(object sender);
}

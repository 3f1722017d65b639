/*
 * One node of the device tree (TreeNode.Tag): a root (ROOT, REAL, VTAL, NTXP), a group
 * (*_GRP) or a device (*_DEV); the groups and devices are rows of VTS_DEVICE.
 */
namespace CMControl
{
	public class DEVICE_INFO
	{
		public string DeviceNo = "";		// VTS_DEVICE.DEVICE_NO (the root's type for a root)
		public string DeviceType = "";		// ROOT, REAL, REAL_GRP, REAL_DEV, VTAL, VTAL_GRP, VTAL_DEV, NTXP, NTXP_GRP, NTXP_DEV
		public string DeviceName = "";
		public string DeviceIP = "";
		public string LoginID = "";
		public string Passwd = "";
		public string ParentNo = "";		// DEVICE_NO of the parent group, or the root's type
		public string Memo = "";
		public string MAC = "";
		public string Model = "";

		public DEVICE_INFO()
		{
		}

		public DEVICE_INFO(string deviceNo, string deviceType, string deviceName)
		{
			this.DeviceNo = deviceNo;
			this.DeviceType = deviceType;
			this.DeviceName = deviceName;
		}

		// Root type of a node type: REAL_GRP -> REAL.
		public string RootType
		{
			get
			{
				int pos = DeviceType.IndexOf('_');
				return (pos < 0 ? DeviceType : DeviceType.Substring(0, pos));
			}
		}

		public override string ToString()
		{
			return DeviceName;
		}
	}
}

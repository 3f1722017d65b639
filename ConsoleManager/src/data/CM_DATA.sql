-- Schema of the program's data file (data/CM_DATA.vme); the data file is made from it when
-- missing. Every column is TEXT. DatabaseManager.InitTable adds the table CONFIG_INFO and the
-- VTS_PORT columns PORT_LIVE_YN, PORT_LIVE_LOGIN_ID, PORT_LIVE_LOGIN_PASSWORD, PORT_LIVE_COMMAND.
--
-- VTS_DEVICE: the groups and devices of the device tree.
--   DEVICE_NO     number of the row (text), unique
--   DEVICE_TYPE   REAL_GRP, REAL_DEV (console server), VTAL_GRP, VTAL_DEV (group of picked
--                 ports), NTXP_GRP, NTXP_DEV (Windows servers)
--   DEVICE_NAME, DEVICE_IP, DEVICE_LOGIN_ID, DEVICE_PASSWD (the console server's login)
--   PARENT_NO     DEVICE_NO of the parent group, or the root: REAL, VTAL or NTXP
--   DEVICE_MEMO, DEVICE_MAC, DEVICE_MODEL
--
-- VTS_PORT: the ports of the devices.
--   DEVICE_ID     DEVICE_NO of the device the row belongs to
--   DEVICE_TYPE   REAL, VTAL or NTXP (the root type of that device)
--   PORT_ID       number of the port within the device (text)
--   PORT_TYPE     REAL (a serial port of a REAL_DEV), NTXP (a server of an NTXP_DEV),
--                 VTAL (a port picked into a VTAL_DEV)
--   PORT_NO       serial port number; PORT_NAME
--   LOCAL_PORT    TCP port of the serial port on the console server
--   LOCAL_PROTOCOL 3 SSH, 4 Raw, otherwise Telnet
--   DEST_IP       address of the server behind the port (NTXP: the server's address)
--   PORT_MEMO
--   OWNER_DEVICE_ID, OWNER_PORT_ID   VTAL rows: the picked port (DEVICE_ID, PORT_ID)
--
-- VTS_SYSTEM: program values by NAME; PASSWORD is the login password (first one: vtsadmin).

CREATE TABLE VTS_DEVICE (
	DEVICE_NO TEXT,
	DEVICE_TYPE TEXT,
	DEVICE_NAME TEXT,
	DEVICE_IP TEXT,
	DEVICE_LOGIN_ID TEXT,
	DEVICE_PASSWD TEXT,
	PARENT_NO TEXT,
	DEVICE_MEMO TEXT,
	DEVICE_MAC TEXT,
	DEVICE_MODEL TEXT
);

CREATE TABLE VTS_PORT (
	DEVICE_ID TEXT,
	DEVICE_TYPE TEXT,
	PORT_ID TEXT,
	PORT_TYPE TEXT,
	PORT_NO TEXT,
	PORT_NAME TEXT,
	LOCAL_PORT TEXT,
	LOCAL_PROTOCOL TEXT,
	DEST_IP TEXT,
	PORT_MEMO TEXT,
	OWNER_DEVICE_ID TEXT,
	OWNER_PORT_ID TEXT
);

CREATE TABLE VTS_SYSTEM (
	NAME TEXT,
	VALUE TEXT
);

INSERT INTO VTS_SYSTEM (NAME, VALUE) VALUES ('PASSWORD', 'vtsadmin');

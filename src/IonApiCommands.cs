/*
 * Holds command names as public string constants, grouped under comments that name a service and
 * its .ion file. Each value is a lowercase word with no separators, and no two constants share a
 * value. Because the members are const, their values are copied into calling code at compile time,
 * so a changed value reaches other assemblies only after they are rebuilt.
 */
namespace IonApi
{
	/// <summary>
	/// This public class defines commands that may make up an URI.
	/// Please see separate published Ion API specifications for more detailed information.
	/// </summary>
	public class IonApiCommands
	{
		// ApplicationService commands (application.ion)
		public const string ION_API_CMD_ABORTDOWNLOADINSTALLER = "abortdownloadinstaller";
		/// <summary>
		/// In every group but the last, each value is the constant's name after ION_API_CMD_, in
		/// lowercase; new entries keeping that pattern can be found by name alone.
		/// </summary>
		public const string ION_API_CMD_CLEANUPDRIVES = "cleanupdrives";
		public const string ION_API_CMD_CONFIGURATIONCONTROL = "configurationcontrol";
		public const string ION_API_CMD_CONFIGURATIONCONTROLRESOURCESTRINGS = "configurationcontrolresourcestrings";
		public const string ION_API_CMD_DOWNLOADINSTALLER = "downloadinstaller";
		/// <summary>
		/// Several commands here have a partner whose value adds the suffix "status", such as
		/// downloadinstaller and downloadinstallerstatus, and installapplication and
		/// installapplicationstatus.
		/// </summary>
		public const string ION_API_CMD_DOWNLOADINSTALLERSTATUS = "downloadinstallerstatus";
		public const string ION_API_CMD_INSTALLAPPLICATION = "installapplication";
		public const string ION_API_CMD_INSTALLAPPLICATIONSTATUS = "installapplicationstatus";
		public const string ION_API_CMD_INTERNETREACHABLE = "internetreachable";
		public const string ION_API_CMD_LICENSEEXIST = "licenseexist";
		public const string ION_API_CMD_PACKAGES = "packages";
		public const string ION_API_CMD_SETUPOSLANGUAGE = "setuposlanguage";
		public const string ION_API_CMD_SETUPKEYBOARDLANGUAGE = "setupkeyboardlanguage";
		public const string ION_API_CMD_SETUPLANGUAGESTATUS = "setuplanguagestatus";
		public const string ION_API_CMD_STARTAPPLYINGWIZARDCONFIGURATION = "startapplyingwizardconfiguration";
		public const string ION_API_CMD_UPLOADLICENSE = "uploadlicense";

		// DeviceService commands (device.ion)
		public const string ION_API_CMD_CONFIGURATION = "configuration";
		/// <summary>
		/// The value "configuration" is also the leading text of "configurationcontrol" and
		/// "configurationcontrolresourcestrings", so only a whole-string comparison tells these
		/// commands apart.
		/// </summary>
		public const string ION_API_CMD_PARAMLIST = "paramlist";
		public const string ION_API_CMD_RELOADPARAMS = "reloadparams";
		public const string ION_API_CMD_RESETPARAMS = "resetparams";
        public const string ION_API_CMD_SETPARAMS = "setparams";
		public const string ION_API_CMD_SAVEPARAMS = "saveparams";
		public const string ION_API_CMD_SCHEMA = "schema";

		// DeviceService commands (media.ion)
		public const string ION_API_CMD_ADDDEVICE = "adddevice";
		public const string ION_API_CMD_REMOVEDEVICE = "removedevice";
		public const string ION_API_CMD_TAMPERING = "tampering";

		// DeviceService commands (io.ion)
		public const string ION_API_CMD_PTZ = "ptz";
		/// <summary>
		/// "ptz" likewise begins the four values that follow it, while "queryptzposition" begins
		/// with "query" instead.
		/// </summary>
		public const string ION_API_CMD_PTZPRESET = "ptzpreset";
		public const string ION_API_CMD_PTZQUERY = "ptzquery";
		public const string ION_API_CMD_PTZTEST = "ptztest";
		public const string ION_API_CMD_PTZVERSION = "ptzversion";
		public const string ION_API_CMD_QUERYPTZPOSITION = "queryptzposition";

		// MediaService commands (media.ion)
		public const string ION_API_CMD_CLIPINFO = "clipinfo";
		public const string ION_API_CMD_DELETECLIPS = "deleteclips";
		/// <summary>
		/// The snapshot commands form get and set pairs for the display output and for the selected
		/// tile, and the clip commands form a lockclips and unlockclips pair.
		/// </summary>
		public const string ION_API_CMD_GETDISPLAYOUTPUTSNAPSHOT = "getdisplayoutputsnapshot";
		public const string ION_API_CMD_GETSELECTEDTILESNAPSHOT = "getselectedtilesnapshot";
		public const string ION_API_CMD_JPEG = "jpeg";
		public const string ION_API_CMD_LOCKCLIPS = "lockclips";
		public const string ION_API_CMD_MEDIA = "media";
		public const string ION_API_CMD_MJPEG = "mjpeg";
		public const string ION_API_CMD_REQUESTIFRAME = "requestiframe";
		public const string ION_API_CMD_RESETSENSOR = "resetsensor";
		public const string ION_API_CMD_SETDISPLAYOUTPUTSNAPSHOT = "setdisplayoutputsnapshot";
		public const string ION_API_CMD_SETSELECTEDTILESNAPSHOT = "setselectedtilesnapshot";
		public const string ION_API_CMD_STARTONDEMANDRECORDING = "startondemandrecording";
		public const string ION_API_CMD_STOPONDEMANDRECORDING = "stopondemandrecording";
		public const string ION_API_CMD_TRIGGERJPEGUPLOAD = "triggerjpegupload";
		public const string ION_API_CMD_UNLOCKCLIPS = "unlockclips";

		// SecurityService commands (security.ion)
		public const string ION_API_CMD_ADDUSER = "adduser";
		public const string ION_API_CMD_BYE = "bye";
		public const string ION_API_CMD_CHANGEPASSWORD = "changepassword";
		public const string ION_API_CMD_CHANGESYSTEMPASSPHRASE = "changesystempassphrase";
		public const string ION_API_CMD_CURRENTUSER = "currentuser";
		/// <summary>
		/// The value is spelled "acces", as in updateaccescontrol below, and is matched as that
		/// literal text.
		/// </summary>
		public const string ION_API_CMD_GETACCESCONTROLHASH = "getaccescontrolhash";
		public const string ION_API_CMD_REMOVEUSER = "removeuser";
		public const string ION_API_CMD_RESETPASSWORD = "resetpassword";
		public const string ION_API_CMD_ROLES = "roles";
		public const string ION_API_CMD_UPDATEACCESCONTROL = "updateaccescontrol";
		public const string ION_API_CMD_USERS = "users";

		// SystemService commands (system.ion)
		public const string ION_API_CMD_ADDNOTIFICATION = "addnotification";
		public const string ION_API_CMD_CHECKRECORDERSTORAGE = "checkrecorderstorage";
		public const string ION_API_CMD_CLEANRECORDERSTORAGE = "cleanrecorderstorage";
		/// <summary>
		/// "discover" is the leading text of the two values after it, so matching on a prefix would
		/// not tell the three commands apart.
		/// </summary>
		public const string ION_API_CMD_DISCOVER = "discover";
		public const string ION_API_CMD_DISCOVERDEVICES = "discoverdevices";
		public const string ION_API_CMD_DISCOVERDEVICECAPABILITIES = "discoverdevicecapabilities";
		public const string ION_API_CMD_ECHO = "echo";
		public const string ION_API_CMD_EVENTS = "events";
		public const string ION_API_CMD_FEATUREOPTIONS = "featureoptions";
		public const string ION_API_CMD_GPS = "gps";
		public const string ION_API_CMD_IDENTIFY = "identify";
		public const string ION_API_CMD_LICENSEOPTIONS = "licenseoptions";
		public const string ION_API_CMD_LICENSINGPACKAGE = "licensingpackage";
		public const string ION_API_CMD_OEMPACKAGE = "oempackage";
		public const string ION_API_CMD_QUERYEVENTS = "queryevents";
		public const string ION_API_CMD_QUERYMETADATA = "querymetadata";
		public const string ION_API_CMD_REBOOT = "reboot";
		public const string ION_API_CMD_REMOVENOTIFICATION = "removenotification";
		public const string ION_API_CMD_SYSINFO = "sysinfo";
		public const string ION_API_CMD_TESTMAILSERVER = "testmailserver";
		public const string ION_API_CMD_UPDATEFEATUREOPTIONS = "updatefeatureoptions";
		public const string ION_API_CMD_UPDATEFIRMWARE = "updatefirmware";

		// SystemService commands (configurationcontrol.ion)
		public const string ION_API_CMD_CHECKIN_CONTENT = "checkin";             // Commit new configuration values.
		/// <summary>
		/// These three values drop the _CONTENT part of their constant names, so CHECKIN_CONTENT
		/// stands for "checkin" and REMOVE_CONTENT for "remove".
		/// </summary>
		public const string ION_API_CMD_CHECKOUT_CONTENT = "checkout";           // Obtain changeset.
		public const string ION_API_CMD_REMOVE_CONTENT = "remove";               // Remove changeset.
	}
}

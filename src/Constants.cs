using System;
using System.Text;
using System.IO;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// These are mutable static fields, not const. Any code can reassign them, and readers see the
	/// current value at run time.
	/// </summary>
	public class Constants
	{
        //Used by the ChannelSettings and EventLogger class.
        public static string STR_SETTING_FILES_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IxmeZo");

        public static string STR_APP_SERVICE_FILE          = "AppService.xml";
        public static string STR_STORAGE_UTILITY_FILE      = "StorageUtility.xml";
        public static string STR_TRANSFER_QUEUE_FILE       = "TransferQueue.xml";
        public static string STR_K2CONFIG_FILE             = "K2Config.xml";
        public static string STR_CATCH_SERVER_MON_FILE     = "CatchServerMonitor.xml";
        
        /// <summary>
        /// The default ports are consecutive, 49168 to 49173, and all lie within 1..MAX_PORT_NUM,
        /// so the defaults pass the range checks in ChannelSettings.
        /// </summary>
        public static int SAN_SERVER_HTTP_PORT             = 49168;
        public static int SAN_SERVER_TCP_PORT              = 49169;
        public static int TRANSFER_QUEUE_SERVICE_PORT      = 49170;
        public static int APP_SERVICE_PORT                 = 49171;
        public static int STORAGE_UTILITY_SERVICE_PORT     = 49172;
        public static int CATCH_SERVER_MONITOR_PORT        = 49173;
        /// <summary>
        /// 65535 is the highest TCP/UDP port number. Ports are accepted from 1 up to this value.
        /// </summary>
        public static int MAX_PORT_NUM                     = 65535;

        public static int APP_SERVICE_TIMEOUT               = 60;
        /// <summary>
        /// 2147483 s is the largest whole number of seconds whose millisecond value fits in an
        /// Int32.
        /// </summary>
        public static int APP_SERVICE_MAX_TIMEOUT           = Int32.MaxValue / 1000;
        
        public static int SAN_SERVER_TIMEOUT               = 60;
        /// <summary>
        /// SAN timeouts above 180 s are reset to SAN_SERVER_TIMEOUT. Values below 1 mean no
        /// timeout.
        /// </summary>
        public static int SAN_SERVER_MAX_TIMEOUT           = 180;

        public static int TRANSFER_QUEUE_TIMEOUT      = 60;
        public static int TRANSFER_QUEUE_MAX_TIMEOUT  = Int32.MaxValue / 1000;

        // get string value for an asset property list
        public static string GetPropertyString(object property)
		{
			// Returns the names of the set flags joined by "+". For example, a value with flags A
			// and B set gives "A+B". A null or unrecognised type returns an empty string, because
			// each "is" test fails.
			StringBuilder propertiesSb = new StringBuilder(50);
			if (property is AssetProperty)
			{
				// A member is listed only when all of its bits are set in the value. The zero
				// member and All are always skipped. Names follow the order of Enum.GetValues,
				// which sorts by unsigned value.
				AssetProperty assetProperty = (AssetProperty)property;
				// loop through the List of enum constants
				//  and add all that are selected in 'property'
				foreach (AssetProperty assetEnum in Enum.GetValues(typeof(AssetProperty)))
				{
					// skip unselected enums, 'None' and 'All'
					if (AssetProperty.None == assetEnum || 
						AssetProperty.All == assetEnum || 
						((assetEnum & assetProperty) != assetEnum))
						continue;

					// "+" goes only between names, never before the first.
					if (0 < propertiesSb.Length)
						propertiesSb.Append("+");
					propertiesSb.Append(assetEnum.ToString());
				}
			}
			else if (property is ChannelProperty)
			{
				ChannelProperty channelProperty = (ChannelProperty)property;
				// loop through the List of enum constants
				//  and add all that are selected in 'property'
				foreach (ChannelProperty channelEnum in Enum.GetValues(typeof(ChannelProperty)))
				{
					// skip unselected enums, 'None' and 'All'
					if (ChannelProperty.None == channelEnum || 
						ChannelProperty.All == channelEnum || 
						((channelEnum & channelProperty) != channelEnum))
						continue;

					if (0 < propertiesSb.Length)
						propertiesSb.Append("+");
					propertiesSb.Append(channelEnum.ToString());
				}
			}
			else if (property is VideoResourceProperty)
			{
				VideoResourceProperty resourceProperty = (VideoResourceProperty)property;
				// loop through the List of enum constants
				//  and add all that are selected in 'property'
				foreach (VideoResourceProperty resourceEnum in Enum.GetValues(typeof(VideoResourceProperty)))
				{
					// skip unselected enums, 'None' and 'All'
					if (VideoResourceProperty.None == resourceEnum || 
						VideoResourceProperty.All == resourceEnum || 
						((resourceEnum & resourceProperty) != resourceEnum))
						continue;

					if (0 < propertiesSb.Length)
						propertiesSb.Append("+");
					propertiesSb.Append(resourceEnum.ToString());
				}
			}
			else if (property is AudioResourceProperty)
			{
				AudioResourceProperty resourceProperty = (AudioResourceProperty)property;
				// loop through the List of enum constants
				//  and add all that are selected in 'property'
				foreach (AudioResourceProperty resourceEnum in Enum.GetValues(typeof(AudioResourceProperty)))
				{
					// skip unselected enums, 'None' and 'All'
					if (AudioResourceProperty.None == resourceEnum || 
						AudioResourceProperty.All == resourceEnum || 
						((resourceEnum & resourceProperty) != resourceEnum))
						continue;

					if (0 < propertiesSb.Length)
						propertiesSb.Append("+");
					propertiesSb.Append(resourceEnum.ToString());
				}
			}
			else if (property is TimecodeResourceProperty)
			{
				TimecodeResourceProperty resourceProperty = (TimecodeResourceProperty)property;
				// loop through the List of enum constants
				//  and add all that are selected in 'property'
				foreach (TimecodeResourceProperty resourceEnum in Enum.GetValues(typeof(TimecodeResourceProperty)))
				{
					// skip unselected enums, 'None' and 'All'
					if (TimecodeResourceProperty.None == resourceEnum || 
						TimecodeResourceProperty.All == resourceEnum || 
						((resourceEnum & resourceProperty) != resourceEnum))
						continue;

					if (0 < propertiesSb.Length)
						propertiesSb.Append("+");
					propertiesSb.Append(resourceEnum.ToString());
				}
			}
			else if (property is GPIResourceProperty)
			{
				GPIResourceProperty resourceProperty = (GPIResourceProperty)property;
				// loop through the List of enum constants
				//  and add all that are selected in 'property'
				foreach (GPIResourceProperty resourceEnum in Enum.GetValues(typeof(GPIResourceProperty)))
				{
					// skip unselected enums, 'None' and 'All'
					if (GPIResourceProperty.None == resourceEnum || 
						GPIResourceProperty.All == resourceEnum || 
						((resourceEnum & resourceProperty) != resourceEnum))
						continue;

					if (0 < propertiesSb.Length)
						propertiesSb.Append("+");
					propertiesSb.Append(resourceEnum.ToString());
				}
			}
			return propertiesSb.ToString();
		}
	}
}

#pragma warning disable 1591

namespace WELVAVEX.Multimeter {
	
	
	/// <summary>
	///  Wrapper class for the resource IDs, strings, etc. provided by the Android Asset Packaging Tool. The designer application file pads some of the values defined by the XML derived R file to preserve a constant size for this file regardless of the number of the resources defined. As you add new resources you should use the Project properties window to regenerate the Resource.Designer.cs by deleting and re-adding the resource files.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
			global::Api.Resource.String.library_name = global::WELVAVEX.Multimeter.Resource.String.library_name;
		}
		
		public class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Color {
			
			// aapt resource value: 0x7f060005
			public const int tellerix_gray = 2131099653;
			
			// aapt resource value: 0x7f060004
			public const int tellerix_lightgray = 2131099652;
			
			// aapt resource value: 0x7f060002
			public const int tellerix_lightred = 2131099650;
			
			// aapt resource value: 0x7f060000
			public const int tellerix_lightwhite = 2131099648;
			
			// aapt resource value: 0x7f060003
			public const int tellerix_red = 2131099651;
			
			// aapt resource value: 0x7f060001
			public const int tellerix_white = 2131099649;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int action = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int action_menu = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int bluetooth = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int bluetoothConnected = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int bottomRoundedWhiteRectangle = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int ExplanationOverlay = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int Icon = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int Tellerix = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int mobile_cassy = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int network = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int networkConnected = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int pause = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int roundedGrayRectangle = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int roundedRedRectangle = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int roundedWhiteRectangle = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int sharing = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int ShopIcon = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int start = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int switchThumb = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int switchThumbActivated = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int switchThumbDefault = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int switchThumbDisabled = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int switchThumbPressed = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int switchTrack = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int switchTrackDefault = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int switchTrackDisabled = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int switchTrackFocused = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int topRoundedRedRectangle = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int unknown = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int usb = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int usbConnected = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int zero = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int button_play = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int button_pause = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int ic_connected_bt = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int ic_disconnected_bt = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int ic_connected_usb = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int ic_disconnected_usb = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int ic_connected_wifi = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int ic_disconnected_wifi = 2130837543;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f050003
			public const int AboutButtons = 2131034115;
			
			// aapt resource value: 0x7f050002
			public const int AboutTitle = 2131034114;
			
			// aapt resource value: 0x7f050000
			public const int ConnectedIcon = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int Icon = 2131034113;
			
			// aapt resource value: 0x7f050027
			public const int DeviceIcon = 2131034151;
			
			// aapt resource value: 0x7f05001f
			public const int DeviceMenu = 2131034143;
			
			// aapt resource value: 0x7f050024
			public const int ListGroupText = 2131034148;
			
			// aapt resource value: 0x7f050028
			public const int ListItemText = 2131034152;
			
			// aapt resource value: 0x7f050019
			public const int Main = 2131034137;
			
			// aapt resource value: 0x7f050020
			public const int MenuExp = 2131034144;
			
			// aapt resource value: 0x7f050022
			public const int MenuLayoutEmpty = 2131034146;
			
			// aapt resource value: 0x7f050026
			public const int MenuLayoutItem = 2131034150;
			
			// aapt resource value: 0x7f050025
			public const int SearchingSpinner = 2131034149;
			
			// aapt resource value: 0x7f050006
			public const int about_close = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int about_website = 2131034119;
			
			// aapt resource value: 0x7f05002a
			public const int background = 2131034154;
			
			// aapt resource value: 0x7f050015
			public const int bottomBar = 2131034133;
			
			// aapt resource value: 0x7f050014
			public const int broadcastDevice = 2131034132;
			
			// aapt resource value: 0x7f050021
			public const int btSearchingSpinner = 2131034145;
			
			// aapt resource value: 0x7f050008
			public const int contentMain = 2131034120;
			
			// aapt resource value: 0x7f05001e
			public const int controlButton = 2131034142;
			
			// aapt resource value: 0x7f05000b
			public const int eventbox = 2131034123;
			
			// aapt resource value: 0x7f05000c
			public const int eventboxText = 2131034124;
			
			// aapt resource value: 0x7f05000f
			public const int inputSwitch = 2131034127;
			
			// aapt resource value: 0x7f05000e
			public const int inputText = 2131034126;
			
			// aapt resource value: 0x7f050004
			public const int tellerix = 2131034116;
			
			// aapt resource value: 0x7f05001b
			public const int menuButton = 2131034139;
			
			// aapt resource value: 0x7f050011
			public const int modeSwitch = 2131034129;
			
			// aapt resource value: 0x7f050010
			public const int modeText = 2131034128;
			
			// aapt resource value: 0x7f05000a
			public const int multimeter = 2131034122;
			
			// aapt resource value: 0x7f050009
			public const int multimeterLayout = 2131034121;
			
			// aapt resource value: 0x7f050018
			public const int overlay_confirm = 2131034136;
			
			// aapt resource value: 0x7f050016
			public const int overlay_desc = 2131034134;
			
			// aapt resource value: 0x7f050017
			public const int overlay_image = 2131034135;
			
			// aapt resource value: 0x7f05000d
			public const int settingsLayout = 2131034125;
			
			// aapt resource value: 0x7f05001d
			public const int sharingButton = 2131034141;
			
			// aapt resource value: 0x7f050029
			public const int streaming = 2131034153;
			
			// aapt resource value: 0x7f050005
			public const int textView1 = 2131034117;
			
			// aapt resource value: 0x7f05001c
			public const int title = 2131034140;
			
			// aapt resource value: 0x7f05001a
			public const int titleBar = 2131034138;
			
			// aapt resource value: 0x7f050023
			public const int usbempty = 2131034147;
			
			// aapt resource value: 0x7f050013
			public const int zeroSwitch = 2131034131;
			
			// aapt resource value: 0x7f050012
			public const int zeroText = 2131034130;
			
			// aapt resource value: 0x7f05002b
			public const int main_graphView = 2131034155;
			
			// aapt resource value: 0x7f05002c
			public const int expandableListView = 2131034156;
			
			// aapt resource value: 0x7f05002d
			public const int sidebar = 2131034157;
			
			// aapt resource value: 0x7f05002e
			public const int controls = 2131034158;
			
			// aapt resource value: 0x7f05002f
			public const int sideContainer = 2131034159;
			
			// aapt resource value: 0x7f050030
			public const int button_playPause = 2131034160;
			
			// aapt resource value: 0x7f050031
			public const int button_share = 2131034161;
			
			// aapt resource value: 0x7f050032
			public const int about = 2131034162;
			
			// aapt resource value: 0x7f050033
			public const int resetOffset = 2131034163;
			
			// aapt resource value: 0x7f050034
			public const int enableVoltageMeasurement = 2131034164;
			
			// aapt resource value: 0x7f050035
			public const int switchMeasurement = 2131034165;
			
			// aapt resource value: 0x7f050038
			public const int ServerSwitch = 2131034168;
			
			// aapt resource value: 0x7f050039
			public const int swap = 2131034169;
			
			// aapt resource value: 0x7f05003a
			public const int swmr = 2131034170;
			
			// aapt resource value: 0x7f05003b
			public const int InformationTab = 2131034171;
			
			// aapt resource value: 0x7f05003c
			public const int ServeringTab = 2131034172;
			
			// aapt resource value: 0x7f05003d
			public const int ServeringTextView = 2131034173;
			
			// aapt resource value: 0x7f05003e
			public const int input = 2131034174;
			
			// aapt resource value: 0x7f05003f
			public const int tare = 2131034175;
			
			// aapt resource value: 0x7f050040
			public const int degC = 2131034176;
			
			// aapt resource value: 0x7f050041
			public const int wholedialog = 2131034177;
			
			// aapt resource value: 0x7f050042
			public const int okBtn = 2131034178;
			
			// aapt resource value: 0x7f050043
			public const int helpBtn = 2131034179;
			
			// aapt resource value: 0x7f050044
			public const int arrow1 = 2131034180;
			
			// aapt resource value: 0x7f050045
			public const int arrow2 = 2131034181;
			
			// aapt resource value: 0x7f050046
			public const int checkDontShowHint = 2131034182;
			
			// aapt resource value: 0x7f050047
			public const int lms_loadingitem = 2131034183;
			
			// aapt resource value: 0x7f050048
			public const int device_label = 2131034184;
			
			// aapt resource value: 0x7f050049
			public const int bullet = 2131034185;
			
			// aapt resource value: 0x7f05004a
			public const int lg_label = 2131034186;
			
			// aapt resource value: 0x7f05004b
			public const int throber = 2131034187;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f030000
			public const int AboutBox = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int ContentLayout = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int ExplanationOverlay = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int Main = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int MenuLayout = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int MenuLayout_empty = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int MenuLayout_group = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int MenuLayout_item = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int main = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int about = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int dialog_overlay = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int device_not_found = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int list_item = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int list_group = 2130903053;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			// aapt resource value: 0x7f080000
			public const int SettingsMenu = 2131230720;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f040008
			public const int BTDevices = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int UsbDevices = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int WiFiDevices = 2130968586;
			
			// aapt resource value: 0x7f040012
			public const int aboutText = 2130968594;
			
			// aapt resource value: 0x7f040004
			public const int amperemeter = 2130968580;
			
			// aapt resource value: 0x7f040029
			public const int background = 2130968617;
			
			// aapt resource value: 0x7f040018
			public const int close = 2130968600;
			
			// aapt resource value: 0x7f040022
			public const int connect = 2130968610;
			
			// aapt resource value: 0x7f040021
			public const int connected_with = 2130968609;
			
			// aapt resource value: 0x7f04000d
			public const int connecting = 2130968589;
			
			// aapt resource value: 0x7f040023
			public const int connection_closed = 2130968611;
			
			// aapt resource value: 0x7f040017
			public const int copyright = 2130968599;
			
			// aapt resource value: 0x7f040013
			public const int developer = 2130968595;
			
			// aapt resource value: 0x7f040014
			public const int developer_names = 2130968596;
			
			// aapt resource value: 0x7f04000f
			public const int error = 2130968591;
			
			// aapt resource value: 0x7f04001e
			public const int error_bt_disabled = 2130968606;
			
			// aapt resource value: 0x7f04001f
			public const int error_bt_not_supported = 2130968607;
			
			// aapt resource value: 0x7f040011
			public const int error_cannot_open = 2130968593;
			
			// aapt resource value: 0x7f040010
			public const int error_not_open = 2130968592;
			
			// aapt resource value: 0x7f04001b
			public const int error_reading = 2130968603;
			
			// aapt resource value: 0x7f040025
			public const int error_server_closed = 2130968613;
			
			// aapt resource value: 0x7f04001d
			public const int error_usb_claim = 2130968605;
			
			// aapt resource value: 0x7f040020
			public const int error_usb_not_supported = 2130968608;
			
			// aapt resource value: 0x7f04001c
			public const int error_writing = 2130968604;
			
			// aapt resource value: 0x7f040006
			public const int input = 2130968582;
			
			// aapt resource value: 0x7f040000
			public const int library_name = 2130968576;
			
			// aapt resource value: 0x7f040007
			public const int mode = 2130968583;
			
			// aapt resource value: 0x7f040001
			public const int multimeter = 2130968577;
			
			// aapt resource value: 0x7f040005
			public const int newtonmeter = 2130968581;
			
			// aapt resource value: 0x7f04000b
			public const int nodevice = 2130968587;
			
			// aapt resource value: 0x7f040028
			public const int overlay_confirm = 2130968616;
			
			// aapt resource value: 0x7f040027
			public const int overlay_desc = 2130968615;
			
			// aapt resource value: 0x7f04000c
			public const int searchingDevices = 2130968588;
			
			// aapt resource value: 0x7f040024
			public const int sharing_error = 2130968612;
			
			// aapt resource value: 0x7f040002
			public const int teslameter = 2130968578;
			
			// aapt resource value: 0x7f04001a
			public const int url = 2130968602;
			
			// aapt resource value: 0x7f040015
			public const int version = 2130968597;
			
			// aapt resource value: 0x7f040016
			public const int version_number = 2130968598;
			
			// aapt resource value: 0x7f040003
			public const int voltmeter = 2130968579;
			
			// aapt resource value: 0x7f04000e
			public const int wait_while_connecting = 2130968590;
			
			// aapt resource value: 0x7f040019
			public const int website = 2130968601;
			
			// aapt resource value: 0x7f040026
			public const int zero = 2130968614;
			
			// aapt resource value: 0x7f04002a
			public const int dialog_connect = 2130968618;
			
			// aapt resource value: 0x7f04002b
			public const int please_wait = 2130968619;
			
			// aapt resource value: 0x7f04002c
			public const int error_title = 2130968620;
			
			// aapt resource value: 0x7f04002d
			public const int device_notConnected = 2130968621;
			
			// aapt resource value: 0x7f04002e
			public const int tcp_cantSharedBySharing = 2130968622;
			
			// aapt resource value: 0x7f04002f
			public const int tcp_connectionClosed = 2130968623;
			
			// aapt resource value: 0x7f040030
			public const int device_noDataReceived = 2130968624;
			
			// aapt resource value: 0x7f040031
			public const int device_connectionError = 2130968625;
			
			// aapt resource value: 0x7f040032
			public const int device_connecting = 2130968626;
			
			// aapt resource value: 0x7f040033
			public const int device_notFound = 2130968627;
			
			// aapt resource value: 0x7f040034
			public const int no_permission_denied = 2130968628;
			
			// aapt resource value: 0x7f040035
			public const int no_connection_permission = 2130968629;
			
			// aapt resource value: 0x7f040036
			public const int tcp_limitConnections = 2130968630;
			
			// aapt resource value: 0x7f040037
			public const int device_hangUp = 2130968631;
			
			// aapt resource value: 0x7f040038
			public const int serveringText = 2130968632;
			
			// aapt resource value: 0x7f040039
			public const int waitingText = 2130968633;
			
			// aapt resource value: 0x7f04003a
			public const int connections_usb = 2130968634;
			
			// aapt resource value: 0x7f04003b
			public const int connections_bluetooth = 2130968635;
			
			// aapt resource value: 0x7f04003c
			public const int connections_network = 2130968636;
			
			// aapt resource value: 0x7f04003d
			public const int noinput = 2130968637;
			
			// aapt resource value: 0x7f04003e
			public const int typebox = 2130968638;
			
			// aapt resource value: 0x7f04003f
			public const int xylbox = 2130968639;
			
			// aapt resource value: 0x7f040040
			public const int ab200box = 2130968640;
			
			// aapt resource value: 0x7f040041
			public const int ab200d10box = 2130968641;
			
			// aapt resource value: 0x7f040042
			public const int urlHelp = 2130968642;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			// aapt resource value: 0x7f070000
			public const int Transparent = 2131165184;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591

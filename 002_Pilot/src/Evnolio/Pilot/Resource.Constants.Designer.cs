#pragma warning disable 1591

namespace Pilot {
	
	
	public partial class Resource {
		
		public partial class Animation {
			
			// aapt resource value: 0x7f010000
			public const int slide_in_up = 2130771968;
			
			// aapt resource value: 0x7f010001
			public const int slide_out_up = 2130771969;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f050000
			public const int androidx_core_secondary_text_default_material_lollipop = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int default_cab_material_toolbar_color = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int error = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int green_info = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int material_darkteal = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int md_grey_800 = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int negru_finalizat = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int primaryColor = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int rosu_info = 2131034120;
			
			// aapt resource value: 0x7f050009
			public const int round_button = 2131034121;
			
			// aapt resource value: 0x7f05000a
			public const int round_button_black = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int satisfactory_ride = 2131034123;
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f070000
			public const int alert_circle_outline = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int direcction_32 = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int direct_32 = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int ic_center_location_foreground = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int ic_menu_notifications = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int ic_menu_notifications_off = 2131165189;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f080000
			public const int action_back = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int action_close_settings = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int action_goto_settings = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int action_refresh = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int activationDetailsTextView = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int additionalCommands = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int additionalDetailsText = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int additionalInfo = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int androidVersionTextView = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int appinfo_app_key = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int appinfo_version = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int appKeyTextView = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int arrow_back_button = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int audioImageViewId = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int authorTextView = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int back_menu_back = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int badgecount = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int barcodeImage = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int bidAdButton = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int bidAdButton1 = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int bidButton = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int bidButton1 = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int bidButton2 = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int bidButtonSpace1 = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int bidButtonSpace2 = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int button = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int button_dispatchCommunication = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int cabLicenseText = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int CancelBtn = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int carLicenseText = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int chat_dispatch_message_edit_text = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int chat_driver_change_menu_item = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int chat_listView = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int chat_message_notification_text = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int chat_message_text = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int chat_refresh_history_menu_item = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int clientAddress = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int clientDistance = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int clientName = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int clientStatus = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int close_button = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int closeAppButton = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int closeButton = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int connectionDownMessage = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int contentTextView = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int dateTextView = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int descriptionTextView = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int details = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int details_panel_header_collapsed = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int details_panel_header_normal = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int device_info = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int dismissButton = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int drawer_layout = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int fragmentContainer = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int homeFrameLayout = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int icon = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int imageView1 = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int imageView2 = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int imageView3 = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int imageView4 = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int info_close = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int item_layout = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int layout_order_details_panel_address = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int layout_order_details_panel_comments = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int list = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int listView = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int loadingMapProgressBar = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int locationStrengthText = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int log_entries_list_view = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int log_entry_details_content_text = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int log_entry_details_timestamp_text = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int log_entry_details_type_text = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int log_entry_details_value_text = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int menu_action_back = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int menu_item_close = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int menu_re_query = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int messageLabelLabel = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int messageLabelTextView = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int messageLayout = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int messages_refresh = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int messageText = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int nanoCodeTextView = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int nav_about = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int nav_backlog = 2131230803;
			
			// aapt resource value: 0x7f080054
			public const int nav_communication = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int nav_contact = 2131230805;
			
			// aapt resource value: 0x7f080056
			public const int nav_events = 2131230806;
			
			// aapt resource value: 0x7f080057
			public const int nav_options = 2131230807;
			
			// aapt resource value: 0x7f080058
			public const int nav_orders = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int nav_station = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int nav_supervisor_penalties = 2131230810;
			
			// aapt resource value: 0x7f08005b
			public const int nav_view = 2131230811;
			
			// aapt resource value: 0x7f08005c
			public const int networkStateText = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int order_address_text = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int order_arrived_button = 2131230814;
			
			// aapt resource value: 0x7f08005f
			public const int order_close_button = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int order_comments_text = 2131230816;
			
			// aapt resource value: 0x7f080061
			public const int order_cost = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int order_create_address_request_button = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int order_messages = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int order_navigate_button = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int order_reinstate_button = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int order_require_client_contact_button = 2131230822;
			
			// aapt resource value: 0x7f080067
			public const int ordersList = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int orderType = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int panel_order_close_icon = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int participantsCount = 2131230826;
			
			// aapt resource value: 0x7f08006b
			public const int PlayBtn = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int playButton = 2131230828;
			
			// aapt resource value: 0x7f08006d
			public const int previewInfoText = 2131230829;
			
			// aapt resource value: 0x7f08006e
			public const int previewSetMessageSoundButton = 2131230830;
			
			// aapt resource value: 0x7f08006f
			public const int previewSoundButton = 2131230831;
			
			// aapt resource value: 0x7f080070
			public const int progressbar = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int readCheckmarkViewId = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int RecBtn = 2131230834;
			
			// aapt resource value: 0x7f080073
			public const int refresh_menu_action = 2131230835;
			
			// aapt resource value: 0x7f080074
			public const int reinitButton = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int retryButton = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int save = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int saveButton = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int saveSetMessageSoundButton = 2131230840;
			
			// aapt resource value: 0x7f080079
			public const int saveSoundButton = 2131230841;
			
			// aapt resource value: 0x7f08007a
			public const int secondsLeft = 2131230842;
			
			// aapt resource value: 0x7f08007b
			public const int SendlBtn = 2131230843;
			
			// aapt resource value: 0x7f08007c
			public const int short_code = 2131230844;
			
			// aapt resource value: 0x7f08007d
			public const int shortCodeTextView = 2131230845;
			
			// aapt resource value: 0x7f08007e
			public const int showMessages = 2131230846;
			
			// aapt resource value: 0x7f08007f
			public const int sliding_layout = 2131230847;
			
			// aapt resource value: 0x7f080080
			public const int sound_spinner = 2131230848;
			
			// aapt resource value: 0x7f080081
			public const int specialLayout = 2131230849;
			
			// aapt resource value: 0x7f080082
			public const int spinnerSetMessageSound = 2131230850;
			
			// aapt resource value: 0x7f080083
			public const int stationMessageContainer = 2131230851;
			
			// aapt resource value: 0x7f080084
			public const int stationMessageText = 2131230852;
			
			// aapt resource value: 0x7f080085
			public const int stationMessageTitle = 2131230853;
			
			// aapt resource value: 0x7f080086
			public const int stations_details_textView = 2131230854;
			
			// aapt resource value: 0x7f080087
			public const int stationsProgressIndicator = 2131230855;
			
			// aapt resource value: 0x7f080088
			public const int stationsViewAll = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int stationsViewInComanda = 2131230857;
			
			// aapt resource value: 0x7f08008a
			public const int stationsViewLiberButton = 2131230858;
			
			// aapt resource value: 0x7f08008b
			public const int stationText = 2131230859;
			
			// aapt resource value: 0x7f08008c
			public const int Status = 2131230860;
			
			// aapt resource value: 0x7f08008d
			public const int status = 2131230861;
			
			// aapt resource value: 0x7f08008e
			public const int supervisor_details_textView = 2131230862;
			
			// aapt resource value: 0x7f08008f
			public const int supervisorCallsButton = 2131230863;
			
			// aapt resource value: 0x7f080090
			public const int supervisorPaymentButton = 2131230864;
			
			// aapt resource value: 0x7f080091
			public const int supervisorPenalties_details_textView = 2131230865;
			
			// aapt resource value: 0x7f080092
			public const int supervisorPenaltiesButton = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int supervisorPenaltiesMiscButton = 2131230867;
			
			// aapt resource value: 0x7f080094
			public const int supervisorPenaltiesPenaltiesButton = 2131230868;
			
			// aapt resource value: 0x7f080095
			public const int supervisorPenaltiesProgressIndicator = 2131230869;
			
			// aapt resource value: 0x7f080096
			public const int supervisorProgressIndicator = 2131230870;
			
			// aapt resource value: 0x7f080097
			public const int supervisorTrollsButton = 2131230871;
			
			// aapt resource value: 0x7f080098
			public const int testNotification = 2131230872;
			
			// aapt resource value: 0x7f080099
			public const int textSizesSpinner = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int textViewAddress = 2131230874;
			
			// aapt resource value: 0x7f08009b
			public const int textViewPhoneNumber = 2131230875;
			
			// aapt resource value: 0x7f08009c
			public const int title = 2131230876;
			
			// aapt resource value: 0x7f08009d
			public const int toggleNotifications = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int toolbarx = 2131230878;
			
			// aapt resource value: 0x7f08009f
			public const int top_save_menu = 2131230879;
			
			// aapt resource value: 0x7f0800a0
			public const int transition_text = 2131230880;
			
			// aapt resource value: 0x7f0800a1
			public const int widget_ride_acceptButton = 2131230881;
			
			// aapt resource value: 0x7f0800a2
			public const int widget_ride_additional = 2131230882;
			
			// aapt resource value: 0x7f0800a3
			public const int widget_ride_address = 2131230883;
			
			// aapt resource value: 0x7f0800a4
			public const int widget_ride_client_name = 2131230884;
			
			// aapt resource value: 0x7f0800a5
			public const int widget_ride_comments = 2131230885;
			
			// aapt resource value: 0x7f0800a6
			public const int widget_ride_distance = 2131230886;
			
			// aapt resource value: 0x7f0800a7
			public const int widget_ride_status = 2131230887;
			
			// aapt resource value: 0x7f0800a8
			public const int nav_header = 2131230888;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7f090000
			public const int abc_config_activityDefaultDur = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int abc_config_activityShortDur = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int app_bar_elevation_anim_duration = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int bottom_sheet_slide_duration = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int cancel_button_image_alpha = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int config_tooltipAnimTime = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int design_snackbar_text_max_lines = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int design_tab_indicator_anim_duration_ms = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int google_play_services_version = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int hide_password_duration = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int m3_btn_anim_delay_ms = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int m3_btn_anim_duration_ms = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public const int m3_card_anim_delay_ms = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public const int m3_card_anim_duration_ms = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int m3_chip_anim_duration = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int m3_sys_motion_duration_extra_long1 = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int m3_sys_motion_duration_extra_long2 = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int m3_sys_motion_duration_extra_long3 = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int m3_sys_motion_duration_extra_long4 = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int m3_sys_motion_duration_long1 = 2131296275;
			
			// aapt resource value: 0x7f090014
			public const int m3_sys_motion_duration_long2 = 2131296276;
			
			// aapt resource value: 0x7f090015
			public const int m3_sys_motion_duration_long3 = 2131296277;
			
			// aapt resource value: 0x7f090016
			public const int m3_sys_motion_duration_long4 = 2131296278;
			
			// aapt resource value: 0x7f090017
			public const int m3_sys_motion_duration_medium1 = 2131296279;
			
			// aapt resource value: 0x7f090018
			public const int m3_sys_motion_duration_medium2 = 2131296280;
			
			// aapt resource value: 0x7f090019
			public const int m3_sys_motion_duration_medium3 = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public const int m3_sys_motion_duration_medium4 = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public const int m3_sys_motion_duration_short1 = 2131296283;
			
			// aapt resource value: 0x7f09001c
			public const int m3_sys_motion_duration_short2 = 2131296284;
			
			// aapt resource value: 0x7f09001d
			public const int m3_sys_motion_duration_short3 = 2131296285;
			
			// aapt resource value: 0x7f09001e
			public const int m3_sys_motion_duration_short4 = 2131296286;
			
			// aapt resource value: 0x7f09001f
			public const int material_motion_duration_long_1 = 2131296287;
			
			// aapt resource value: 0x7f090020
			public const int material_motion_duration_long_2 = 2131296288;
			
			// aapt resource value: 0x7f090021
			public const int material_motion_duration_medium_1 = 2131296289;
			
			// aapt resource value: 0x7f090022
			public const int material_motion_duration_medium_2 = 2131296290;
			
			// aapt resource value: 0x7f090023
			public const int material_motion_duration_short_1 = 2131296291;
			
			// aapt resource value: 0x7f090024
			public const int material_motion_duration_short_2 = 2131296292;
			
			// aapt resource value: 0x7f090025
			public const int material_motion_path = 2131296293;
			
			// aapt resource value: 0x7f090026
			public const int mtrl_badge_max_character_count = 2131296294;
			
			// aapt resource value: 0x7f090027
			public const int mtrl_btn_anim_delay_ms = 2131296295;
			
			// aapt resource value: 0x7f090028
			public const int mtrl_btn_anim_duration_ms = 2131296296;
			
			// aapt resource value: 0x7f090029
			public const int mtrl_calendar_header_orientation = 2131296297;
			
			// aapt resource value: 0x7f09002a
			public const int mtrl_calendar_selection_text_lines = 2131296298;
			
			// aapt resource value: 0x7f09002b
			public const int mtrl_calendar_year_selector_span = 2131296299;
			
			// aapt resource value: 0x7f09002c
			public const int mtrl_card_anim_delay_ms = 2131296300;
			
			// aapt resource value: 0x7f09002d
			public const int mtrl_card_anim_duration_ms = 2131296301;
			
			// aapt resource value: 0x7f09002e
			public const int mtrl_chip_anim_duration = 2131296302;
			
			// aapt resource value: 0x7f09002f
			public const int mtrl_switch_thumb_motion_duration = 2131296303;
			
			// aapt resource value: 0x7f090030
			public const int mtrl_switch_thumb_post_morphing_duration = 2131296304;
			
			// aapt resource value: 0x7f090032
			public const int mtrl_switch_thumb_pressed_duration = 2131296306;
			
			// aapt resource value: 0x7f090031
			public const int mtrl_switch_thumb_pre_morphing_duration = 2131296305;
			
			// aapt resource value: 0x7f090033
			public const int mtrl_switch_thumb_viewport_center_coordinate = 2131296307;
			
			// aapt resource value: 0x7f090034
			public const int mtrl_switch_thumb_viewport_size = 2131296308;
			
			// aapt resource value: 0x7f090035
			public const int mtrl_switch_track_viewport_height = 2131296309;
			
			// aapt resource value: 0x7f090036
			public const int mtrl_switch_track_viewport_width = 2131296310;
			
			// aapt resource value: 0x7f090037
			public const int mtrl_tab_indicator_anim_duration_ms = 2131296311;
			
			// aapt resource value: 0x7f090038
			public const int mtrl_view_gone = 2131296312;
			
			// aapt resource value: 0x7f090039
			public const int mtrl_view_invisible = 2131296313;
			
			// aapt resource value: 0x7f09003a
			public const int mtrl_view_visible = 2131296314;
			
			// aapt resource value: 0x7f09003b
			public const int preferences_detail_pane_weight = 2131296315;
			
			// aapt resource value: 0x7f09003c
			public const int preferences_header_pane_weight = 2131296316;
			
			// aapt resource value: 0x7f09003d
			public const int show_password_duration = 2131296317;
			
			// aapt resource value: 0x7f09003e
			public const int status_bar_notification_info_maxnum = 2131296318;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Interpolator {
			
			// aapt resource value: 0x7f0a0000
			public const int btn_checkbox_checked_mtrl_animation_interpolator_0 = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int btn_checkbox_checked_mtrl_animation_interpolator_1 = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int btn_checkbox_unchecked_mtrl_animation_interpolator_0 = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int btn_checkbox_unchecked_mtrl_animation_interpolator_1 = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int btn_radio_to_off_mtrl_animation_interpolator_0 = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int btn_radio_to_on_mtrl_animation_interpolator_0 = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int fast_out_slow_in = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int m3_sys_motion_easing_emphasized = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int m3_sys_motion_easing_emphasized_accelerate = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int m3_sys_motion_easing_emphasized_decelerate = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int m3_sys_motion_easing_linear = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int m3_sys_motion_easing_standard = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int m3_sys_motion_easing_standard_accelerate = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int m3_sys_motion_easing_standard_decelerate = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int mtrl_fast_out_linear_in = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int mtrl_fast_out_slow_in = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int mtrl_linear = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int mtrl_linear_out_slow_in = 2131361809;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0b0000
			public const int abc_action_bar_title_item = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int abc_action_bar_up_container = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int abc_action_menu_item_layout = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int abc_action_menu_layout = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int abc_action_mode_bar = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int abc_action_mode_close_item_material = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int abc_activity_chooser_view = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int abc_activity_chooser_view_list_item = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int abc_alert_dialog_material = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int abc_alert_dialog_title_material = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int abc_cascading_menu_item_layout = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int abc_dialog_title_material = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int abc_expanded_menu_layout = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int abc_list_menu_item_checkbox = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int abc_list_menu_item_icon = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public const int abc_list_menu_item_layout = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int abc_list_menu_item_radio = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public const int abc_popup_menu_header_item_layout = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public const int abc_popup_menu_item_layout = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public const int abc_screen_content_include = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public const int abc_screen_simple = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public const int abc_screen_simple_overlay_action_mode = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public const int abc_screen_toolbar = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public const int abc_search_dropdown_item_icons_2line = 2131427352;
			
			// aapt resource value: 0x7f0b0019
			public const int abc_search_view = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public const int abc_select_dialog_material = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int abc_tooltip = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public const int fragment_about = 2131427356;
			
			// aapt resource value: 0x7f0b001e
			public const int ApplicationErrorLayout = 2131427358;
			
			// aapt resource value: 0x7f0b001d
			public const int app_bar = 2131427357;
			
			// aapt resource value: 0x7f0b001f
			public const int browser_actions_context_menu_page = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public const int browser_actions_context_menu_row = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public const int message_incoming = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int message_left_special = 2131427362;
			
			// aapt resource value: 0x7f0b0023
			public const int message_outgoing = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public const int message_right_special = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public const int chatMessageItemSpecial = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public const int ConnectionDownLayout = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public const int fragment_contact = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public const int content_main = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public const int CurrentOrderDetailLayout = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public const int custom_dialog = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public const int design_bottom_navigation_item = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public const int design_bottom_sheet_dialog = 2131427372;
			
			// aapt resource value: 0x7f0b002d
			public const int design_layout_snackbar = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public const int design_layout_snackbar_include = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public const int design_layout_tab_icon = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public const int design_layout_tab_text = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public const int design_menu_item_action_area = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public const int design_navigation_item = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int design_navigation_item_header = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int design_navigation_item_separator = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int design_navigation_item_subheader = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int design_navigation_menu = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int design_navigation_menu_item = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int design_text_input_end_icon = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int design_text_input_start_icon = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int fragment_dispatch_chat = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int expand_button = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int fragment_how_it_works = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int headerdrawerlayout = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int fragment_home = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int image_frame = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int fragment_log_entries = 2131427392;
			
			// aapt resource value: 0x7f0b0041
			public const int fragment_log_details = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int m3_alert_dialog = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int m3_alert_dialog_actions = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int m3_alert_dialog_title = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int m3_auto_complete_simple_item = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public const int m3_side_sheet_dialog = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public const int activity_main = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public const int material_chip_input_combo = 2131427400;
			
			// aapt resource value: 0x7f0b004d
			public const int material_clockface_textview = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public const int material_clockface_view = 2131427406;
			
			// aapt resource value: 0x7f0b0049
			public const int material_clock_display = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public const int material_clock_display_divider = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public const int material_clock_period_toggle = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int material_clock_period_toggle_land = 2131427404;
			
			// aapt resource value: 0x7f0b004f
			public const int material_radial_view_group = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public const int material_textinput_timepicker = 2131427408;
			
			// aapt resource value: 0x7f0b0053
			public const int material_timepicker = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public const int material_timepicker_dialog = 2131427412;
			
			// aapt resource value: 0x7f0b0055
			public const int material_timepicker_textinput_display = 2131427413;
			
			// aapt resource value: 0x7f0b0051
			public const int material_time_chip = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public const int material_time_input = 2131427410;
			
			// aapt resource value: 0x7f0b0056
			public const int message = 2131427414;
			
			// aapt resource value: 0x7f0b0058
			public const int messages = 2131427416;
			
			// aapt resource value: 0x7f0b0057
			public const int CustomBadgeLayout = 2131427415;
			
			// aapt resource value: 0x7f0b0059
			public const int mtrl_alert_dialog = 2131427417;
			
			// aapt resource value: 0x7f0b005a
			public const int mtrl_alert_dialog_actions = 2131427418;
			
			// aapt resource value: 0x7f0b005b
			public const int mtrl_alert_dialog_title = 2131427419;
			
			// aapt resource value: 0x7f0b005c
			public const int mtrl_alert_select_dialog_item = 2131427420;
			
			// aapt resource value: 0x7f0b005d
			public const int mtrl_alert_select_dialog_multichoice = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public const int mtrl_alert_select_dialog_singlechoice = 2131427422;
			
			// aapt resource value: 0x7f0b005f
			public const int mtrl_auto_complete_simple_item = 2131427423;
			
			// aapt resource value: 0x7f0b0060
			public const int mtrl_calendar_day = 2131427424;
			
			// aapt resource value: 0x7f0b0062
			public const int mtrl_calendar_days_of_week = 2131427426;
			
			// aapt resource value: 0x7f0b0061
			public const int mtrl_calendar_day_of_week = 2131427425;
			
			// aapt resource value: 0x7f0b0063
			public const int mtrl_calendar_horizontal = 2131427427;
			
			// aapt resource value: 0x7f0b0064
			public const int mtrl_calendar_month = 2131427428;
			
			// aapt resource value: 0x7f0b0067
			public const int mtrl_calendar_months = 2131427431;
			
			// aapt resource value: 0x7f0b0065
			public const int mtrl_calendar_month_labeled = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public const int mtrl_calendar_month_navigation = 2131427430;
			
			// aapt resource value: 0x7f0b0068
			public const int mtrl_calendar_vertical = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public const int mtrl_calendar_year = 2131427433;
			
			// aapt resource value: 0x7f0b006a
			public const int mtrl_layout_snackbar = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public const int mtrl_layout_snackbar_include = 2131427435;
			
			// aapt resource value: 0x7f0b006c
			public const int mtrl_navigation_rail_item = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public const int mtrl_picker_actions = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public const int mtrl_picker_dialog = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int mtrl_picker_fullscreen = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public const int mtrl_picker_header_dialog = 2131427440;
			
			// aapt resource value: 0x7f0b0071
			public const int mtrl_picker_header_fullscreen = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public const int mtrl_picker_header_selection_text = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int mtrl_picker_header_title_text = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public const int mtrl_picker_header_toggle = 2131427444;
			
			// aapt resource value: 0x7f0b0075
			public const int mtrl_picker_text_input_date = 2131427445;
			
			// aapt resource value: 0x7f0b0076
			public const int mtrl_picker_text_input_date_range = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int mtrl_search_bar = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public const int mtrl_search_view = 2131427448;
			
			// aapt resource value: 0x7f0b0079
			public const int noconnection = 2131427449;
			
			// aapt resource value: 0x7f0b007a
			public const int nolocation = 2131427450;
			
			// aapt resource value: 0x7f0b007b
			public const int noservice = 2131427451;
			
			// aapt resource value: 0x7f0b007c
			public const int notification_action = 2131427452;
			
			// aapt resource value: 0x7f0b007d
			public const int notification_action_tombstone = 2131427453;
			
			// aapt resource value: 0x7f0b007e
			public const int notification_template_custom_big = 2131427454;
			
			// aapt resource value: 0x7f0b007f
			public const int notification_template_icon_group = 2131427455;
			
			// aapt resource value: 0x7f0b0080
			public const int notification_template_part_chronometer = 2131427456;
			
			// aapt resource value: 0x7f0b0081
			public const int notification_template_part_time = 2131427457;
			
			// aapt resource value: 0x7f0b0082
			public const int noupdate = 2131427458;
			
			// aapt resource value: 0x7f0b0083
			public const int noversion = 2131427459;
			
			// aapt resource value: 0x7f0b0085
			public const int orders_fragment = 2131427461;
			
			// aapt resource value: 0x7f0b0084
			public const int order_recyclerview_item = 2131427460;
			
			// aapt resource value: 0x7f0b0086
			public const int penality_fragment = 2131427462;
			
			// aapt resource value: 0x7f0b0087
			public const int pending_activation_fragment = 2131427463;
			
			// aapt resource value: 0x7f0b0088
			public const int pendingBackgroundPermissionLayout = 2131427464;
			
			// aapt resource value: 0x7f0b0089
			public const int pendingNotificationPermissionLayout = 2131427465;
			
			// aapt resource value: 0x7f0b008a
			public const int pending_permission_fragment = 2131427466;
			
			// aapt resource value: 0x7f0b008b
			public const int preference = 2131427467;
			
			// aapt resource value: 0x7f0b008c
			public const int preference_category = 2131427468;
			
			// aapt resource value: 0x7f0b008d
			public const int preference_category_material = 2131427469;
			
			// aapt resource value: 0x7f0b008e
			public const int preference_dialog_edittext = 2131427470;
			
			// aapt resource value: 0x7f0b008f
			public const int preference_dropdown = 2131427471;
			
			// aapt resource value: 0x7f0b0090
			public const int preference_dropdown_material = 2131427472;
			
			// aapt resource value: 0x7f0b0091
			public const int preference_information = 2131427473;
			
			// aapt resource value: 0x7f0b0092
			public const int preference_information_material = 2131427474;
			
			// aapt resource value: 0x7f0b0093
			public const int preference_list_fragment = 2131427475;
			
			// aapt resource value: 0x7f0b0094
			public const int preference_material = 2131427476;
			
			// aapt resource value: 0x7f0b0095
			public const int preference_recyclerview = 2131427477;
			
			// aapt resource value: 0x7f0b0096
			public const int preference_widget_checkbox = 2131427478;
			
			// aapt resource value: 0x7f0b0097
			public const int preference_widget_seekbar = 2131427479;
			
			// aapt resource value: 0x7f0b0098
			public const int preference_widget_seekbar_material = 2131427480;
			
			// aapt resource value: 0x7f0b0099
			public const int preference_widget_switch = 2131427481;
			
			// aapt resource value: 0x7f0b009a
			public const int preference_widget_switch_compat = 2131427482;
			
			// aapt resource value: 0x7f0b009b
			public const int register_fragment = 2131427483;
			
			// aapt resource value: 0x7f0b009c
			public const int widget_ride = 2131427484;
			
			// aapt resource value: 0x7f0b009d
			public const int select_dialog_item_material = 2131427485;
			
			// aapt resource value: 0x7f0b009e
			public const int select_dialog_multichoice_material = 2131427486;
			
			// aapt resource value: 0x7f0b009f
			public const int select_dialog_singlechoice_material = 2131427487;
			
			// aapt resource value: 0x7f0b00a0
			public const int ServerConnectionDownDialog = 2131427488;
			
			// aapt resource value: 0x7f0b00a1
			public const int SetNightModeIntervalLayout = 2131427489;
			
			// aapt resource value: 0x7f0b00a2
			public const int settings_orders_fragment = 2131427490;
			
			// aapt resource value: 0x7f0b00a3
			public const int setsound_view_pager = 2131427491;
			
			// aapt resource value: 0x7f0b00a4
			public const int settingsLayout = 2131427492;
			
			// aapt resource value: 0x7f0b00a5
			public const int custom_station_dialog = 2131427493;
			
			// aapt resource value: 0x7f0b00a6
			public const int stations_view_pager = 2131427494;
			
			// aapt resource value: 0x7f0b00a7
			public const int supervisor_view_pager = 2131427495;
			
			// aapt resource value: 0x7f0b00a8
			public const int supervisor_penalties_view_pager = 2131427496;
			
			// aapt resource value: 0x7f0b00a9
			public const int support_simple_spinner_dropdown_item = 2131427497;
			
			// aapt resource value: 0x7f0b00aa
			public const int message_empty = 2131427498;
			
			// aapt resource value: 0x7f0b00ab
			public const int SetMessageSoundFilestreamLayout = 2131427499;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f0d0000
			public const int action_menu = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int back_menu = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int toolbar_menu = 2131558402;
			
			// aapt resource value: 0x7f0d0003
			public const int navmenu = 2131558403;
			
			// aapt resource value: 0x7f0d0004
			public const int activation_menu = 2131558404;
			
			// aapt resource value: 0x7f0d0005
			public const int chat_menu = 2131558405;
			
			// aapt resource value: 0x7f0d0006
			public const int driver_change_menu = 2131558406;
			
			// aapt resource value: 0x7f0d0007
			public const int home = 2131558407;
			
			// aapt resource value: 0x7f0d0008
			public const int how_it_works = 2131558408;
			
			// aapt resource value: 0x7f0d0009
			public const int menu = 2131558409;
			
			// aapt resource value: 0x7f0d000a
			public const int menu_about = 2131558410;
			
			// aapt resource value: 0x7f0d000b
			public const int navigation = 2131558411;
			
			// aapt resource value: 0x7f0d000c
			public const int orders = 2131558412;
			
			// aapt resource value: 0x7f0d000d
			public const int re_query = 2131558413;
			
			// aapt resource value: 0x7f0d000e
			public const int still_no_permissions_menu = 2131558414;
			
			// aapt resource value: 0x7f0d000f
			public const int toolbar_save = 2131558415;
			
			// aapt resource value: 0x7f0d0010
			public const int top_save_menu = 2131558416;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class Mipmap {
			
			// aapt resource value: 0x7f0e0000
			public const int ic_launcher = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int ic_launcher_foreground = 2131623937;
			
			// aapt resource value: 0x7f0e0002
			public const int ic_launcher_round = 2131623938;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f100000
			public const int bells = 2131755008;
			
			// aapt resource value: 0x7f100001
			public const int car_alarm = 2131755009;
			
			// aapt resource value: 0x7f100002
			public const int car_alarm1 = 2131755010;
			
			// aapt resource value: 0x7f100003
			public const int new_ride_station = 2131755011;
			
			// aapt resource value: 0x7f100004
			public const int digital = 2131755012;
			
			// aapt resource value: 0x7f100005
			public const int doorbell = 2131755013;
			
			// aapt resource value: 0x7f100006
			public const int new_ride_no_station = 2131755014;
			
			// aapt resource value: 0x7f100007
			public const int new_ride_ks = 2131755015;
			
			// aapt resource value: 0x7f100008
			public const int organ = 2131755016;
			
			// aapt resource value: 0x7f100009
			public const int organ2 = 2131755017;
			
			// aapt resource value: 0x7f10000a
			public const int organ3 = 2131755018;
			
			// aapt resource value: 0x7f10000b
			public const int organ4 = 2131755019;
			
			// aapt resource value: 0x7f10000c
			public const int police = 2131755020;
			
			// aapt resource value: 0x7f10000d
			public const int power = 2131755021;
			
			// aapt resource value: 0x7f10000e
			public const int radio = 2131755022;
			
			// aapt resource value: 0x7f10000f
			public const int br_short = 2131755023;
			
			// aapt resource value: 0x7f100010
			public const int techno = 2131755024;
			
			// aapt resource value: 0x7f100011
			public const int trumpet = 2131755025;
			
			// aapt resource value: 0x7f100012
			public const int warning = 2131755026;
			
			// aapt resource value: 0x7f100013
			public const int whistle = 2131755027;
			
			// aapt resource value: 0x7f100014
			public const int whistle2 = 2131755028;
			
			// aapt resource value: 0x7f100015
			public const int chat_in_screen = 2131755029;
			
			// aapt resource value: 0x7f100016
			public const int chat_message = 2131755030;
			
			// aapt resource value: 0x7f100017
			public const int chat_message_2 = 2131755031;
			
			// aapt resource value: 0x7f100018
			public const int chat_reminder = 2131755032;
			
			// aapt resource value: 0x7f100019
			public const int firebase_common_keep = 2131755033;
			
			// aapt resource value: 0x7f10001a
			public const int notification = 2131755034;
			
			// aapt resource value: 0x7f10001b
			public const int option_not_available = 2131755035;
			
			// aapt resource value: 0x7f10001c
			public const int cancel_ride = 2131755036;
			
			// aapt resource value: 0x7f10001d
			public const int confirm_ride = 2131755037;
			
			// aapt resource value: 0x7f10001e
			public const int bell = 2131755038;
			
			// aapt resource value: 0x7f10001f
			public const int buzzer = 2131755039;
			
			// aapt resource value: 0x7f100020
			public const int error_buzz = 2131755040;
			
			// aapt resource value: 0x7f100021
			public const int station_entry = 2131755041;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class Plurals {
			
			// aapt resource value: 0x7f0f0000
			public const int mtrl_badge_content_description = 2131689472;
			
			static Plurals() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Plurals() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f110000
			public const int abc_action_bar_home_description = 2131820544;
			
			// aapt resource value: 0x7f110001
			public const int abc_action_bar_up_description = 2131820545;
			
			// aapt resource value: 0x7f110002
			public const int abc_action_menu_overflow_description = 2131820546;
			
			// aapt resource value: 0x7f110003
			public const int abc_action_mode_done = 2131820547;
			
			// aapt resource value: 0x7f110005
			public const int abc_activitychooserview_choose_application = 2131820549;
			
			// aapt resource value: 0x7f110004
			public const int abc_activity_chooser_view_see_all = 2131820548;
			
			// aapt resource value: 0x7f110006
			public const int abc_capital_off = 2131820550;
			
			// aapt resource value: 0x7f110007
			public const int abc_capital_on = 2131820551;
			
			// aapt resource value: 0x7f110008
			public const int abc_menu_alt_shortcut_label = 2131820552;
			
			// aapt resource value: 0x7f110009
			public const int abc_menu_ctrl_shortcut_label = 2131820553;
			
			// aapt resource value: 0x7f11000a
			public const int abc_menu_delete_shortcut_label = 2131820554;
			
			// aapt resource value: 0x7f11000b
			public const int abc_menu_enter_shortcut_label = 2131820555;
			
			// aapt resource value: 0x7f11000c
			public const int abc_menu_function_shortcut_label = 2131820556;
			
			// aapt resource value: 0x7f11000d
			public const int abc_menu_meta_shortcut_label = 2131820557;
			
			// aapt resource value: 0x7f11000e
			public const int abc_menu_shift_shortcut_label = 2131820558;
			
			// aapt resource value: 0x7f11000f
			public const int abc_menu_space_shortcut_label = 2131820559;
			
			// aapt resource value: 0x7f110010
			public const int abc_menu_sym_shortcut_label = 2131820560;
			
			// aapt resource value: 0x7f110011
			public const int abc_prepend_shortcut_label = 2131820561;
			
			// aapt resource value: 0x7f110013
			public const int abc_searchview_description_clear = 2131820563;
			
			// aapt resource value: 0x7f110014
			public const int abc_searchview_description_query = 2131820564;
			
			// aapt resource value: 0x7f110015
			public const int abc_searchview_description_search = 2131820565;
			
			// aapt resource value: 0x7f110016
			public const int abc_searchview_description_submit = 2131820566;
			
			// aapt resource value: 0x7f110017
			public const int abc_searchview_description_voice = 2131820567;
			
			// aapt resource value: 0x7f110012
			public const int abc_search_hint = 2131820562;
			
			// aapt resource value: 0x7f110018
			public const int abc_shareactionprovider_share_with = 2131820568;
			
			// aapt resource value: 0x7f110019
			public const int abc_shareactionprovider_share_with_application = 2131820569;
			
			// aapt resource value: 0x7f11001a
			public const int abc_toolbar_collapse_description = 2131820570;
			
			// aapt resource value: 0x7f11001b
			public const int androidx_startup = 2131820571;
			
			// aapt resource value: 0x7f11001d
			public const int appbar_scrolling_view_behavior = 2131820573;
			
			// aapt resource value: 0x7f11001c
			public const int app_name = 2131820572;
			
			// aapt resource value: 0x7f11001e
			public const int occupied = 2131820574;
			
			// aapt resource value: 0x7f11001f
			public const int no_notifications = 2131820575;
			
			// aapt resource value: 0x7f110020
			public const int has_notifications = 2131820576;
			
			// aapt resource value: 0x7f110021
			public const int bid_listen_suspended = 2131820577;
			
			// aapt resource value: 0x7f110023
			public const int bottomsheet_action_collapse = 2131820579;
			
			// aapt resource value: 0x7f110024
			public const int bottomsheet_action_expand = 2131820580;
			
			// aapt resource value: 0x7f110025
			public const int bottomsheet_action_expand_halfway = 2131820581;
			
			// aapt resource value: 0x7f110026
			public const int bottomsheet_drag_handle_clicked = 2131820582;
			
			// aapt resource value: 0x7f110027
			public const int bottomsheet_drag_handle_content_description = 2131820583;
			
			// aapt resource value: 0x7f110022
			public const int bottom_sheet_behavior = 2131820578;
			
			// aapt resource value: 0x7f110028
			public const int btn_arrived_at_destination = 2131820584;
			
			// aapt resource value: 0x7f110029
			public const int btn_ask_for_reinstate = 2131820585;
			
			// aapt resource value: 0x7f11002a
			public const int btn_client_contact = 2131820586;
			
			// aapt resource value: 0x7f11002b
			public const int btn_close_order_detail = 2131820587;
			
			// aapt resource value: 0x7f11002d
			public const int addressRequestProcessing = 2131820589;
			
			// aapt resource value: 0x7f11002c
			public const int orderAddressRequest = 2131820588;
			
			// aapt resource value: 0x7f11002e
			public const int btn_map_navigation_label = 2131820590;
			
			// aapt resource value: 0x7f11002f
			public const int rideCanceled = 2131820591;
			
			// aapt resource value: 0x7f110030
			public const int character_counter_content_description = 2131820592;
			
			// aapt resource value: 0x7f110031
			public const int character_counter_overflowed_content_description = 2131820593;
			
			// aapt resource value: 0x7f110032
			public const int character_counter_pattern = 2131820594;
			
			// aapt resource value: 0x7f110033
			public const int chat_message_placeholder = 2131820595;
			
			// aapt resource value: 0x7f110034
			public const int clear_text_end_icon_content_description = 2131820596;
			
			// aapt resource value: 0x7f110035
			public const int navigation_drawer_close = 2131820597;
			
			// aapt resource value: 0x7f110037
			public const int common_google_play_services_enable_button = 2131820599;
			
			// aapt resource value: 0x7f110038
			public const int common_google_play_services_enable_text = 2131820600;
			
			// aapt resource value: 0x7f110039
			public const int common_google_play_services_enable_title = 2131820601;
			
			// aapt resource value: 0x7f11003a
			public const int common_google_play_services_install_button = 2131820602;
			
			// aapt resource value: 0x7f11003b
			public const int common_google_play_services_install_text = 2131820603;
			
			// aapt resource value: 0x7f11003c
			public const int common_google_play_services_install_title = 2131820604;
			
			// aapt resource value: 0x7f11003d
			public const int common_google_play_services_notification_channel_name = 2131820605;
			
			// aapt resource value: 0x7f11003e
			public const int common_google_play_services_notification_ticker = 2131820606;
			
			// aapt resource value: 0x7f11003f
			public const int common_google_play_services_unknown_issue = 2131820607;
			
			// aapt resource value: 0x7f110040
			public const int common_google_play_services_unsupported_text = 2131820608;
			
			// aapt resource value: 0x7f110041
			public const int common_google_play_services_update_button = 2131820609;
			
			// aapt resource value: 0x7f110042
			public const int common_google_play_services_update_text = 2131820610;
			
			// aapt resource value: 0x7f110043
			public const int common_google_play_services_update_title = 2131820611;
			
			// aapt resource value: 0x7f110044
			public const int common_google_play_services_updating_text = 2131820612;
			
			// aapt resource value: 0x7f110045
			public const int common_google_play_services_wear_update_text = 2131820613;
			
			// aapt resource value: 0x7f110046
			public const int common_open_on_phone = 2131820614;
			
			// aapt resource value: 0x7f110047
			public const int common_signin_button_text = 2131820615;
			
			// aapt resource value: 0x7f110048
			public const int common_signin_button_text_long = 2131820616;
			
			// aapt resource value: 0x7f110036
			public const int com_google_firebase_crashlytics_mapping_file_id = 2131820598;
			
			// aapt resource value: 0x7f110049
			public const int connection_established = 2131820617;
			
			// aapt resource value: 0x7f11004a
			public const int connection_closed = 2131820618;
			
			// aapt resource value: 0x7f11004b
			public const int copy = 2131820619;
			
			// aapt resource value: 0x7f11004c
			public const int copy_toast_msg = 2131820620;
			
			// aapt resource value: 0x7f11004d
			public const int default_web_client_id = 2131820621;
			
			// aapt resource value: 0x7f11004e
			public const int error_a11y_label = 2131820622;
			
			// aapt resource value: 0x7f11004f
			public const int error_icon_content_description = 2131820623;
			
			// aapt resource value: 0x7f110050
			public const int expand_button_title = 2131820624;
			
			// aapt resource value: 0x7f110051
			public const int exposed_dropdown_menu_content_description = 2131820625;
			
			// aapt resource value: 0x7f110052
			public const int fab_transformation_scrim_behavior = 2131820626;
			
			// aapt resource value: 0x7f110053
			public const int fab_transformation_sheet_behavior = 2131820627;
			
			// aapt resource value: 0x7f110054
			public const int fallback_menu_item_copy_link = 2131820628;
			
			// aapt resource value: 0x7f110055
			public const int fallback_menu_item_open_in_browser = 2131820629;
			
			// aapt resource value: 0x7f110056
			public const int fallback_menu_item_share_link = 2131820630;
			
			// aapt resource value: 0x7f110057
			public const int gcm_defaultSenderId = 2131820631;
			
			// aapt resource value: 0x7f110058
			public const int google_api_key = 2131820632;
			
			// aapt resource value: 0x7f110059
			public const int google_app_id = 2131820633;
			
			// aapt resource value: 0x7f11005a
			public const int google_crash_reporting_api_key = 2131820634;
			
			// aapt resource value: 0x7f11005b
			public const int google_maps_key = 2131820635;
			
			// aapt resource value: 0x7f11005c
			public const int google_storage_bucket = 2131820636;
			
			// aapt resource value: 0x7f11005d
			public const int hide_bottom_view_on_scroll_behavior = 2131820637;
			
			// aapt resource value: 0x7f11005e
			public const int icon_content_description = 2131820638;
			
			// aapt resource value: 0x7f11005f
			public const int item_view_role_description = 2131820639;
			
			// aapt resource value: 0x7f110060
			public const int loading_map = 2131820640;
			
			// aapt resource value: 0x7f110061
			public const int location_updated = 2131820641;
			
			// aapt resource value: 0x7f110062
			public const int m3_sys_motion_easing_emphasized = 2131820642;
			
			// aapt resource value: 0x7f110063
			public const int m3_sys_motion_easing_emphasized_accelerate = 2131820643;
			
			// aapt resource value: 0x7f110064
			public const int m3_sys_motion_easing_emphasized_decelerate = 2131820644;
			
			// aapt resource value: 0x7f110065
			public const int m3_sys_motion_easing_emphasized_path_data = 2131820645;
			
			// aapt resource value: 0x7f110066
			public const int m3_sys_motion_easing_legacy = 2131820646;
			
			// aapt resource value: 0x7f110067
			public const int m3_sys_motion_easing_legacy_accelerate = 2131820647;
			
			// aapt resource value: 0x7f110068
			public const int m3_sys_motion_easing_legacy_decelerate = 2131820648;
			
			// aapt resource value: 0x7f110069
			public const int m3_sys_motion_easing_linear = 2131820649;
			
			// aapt resource value: 0x7f11006a
			public const int m3_sys_motion_easing_standard = 2131820650;
			
			// aapt resource value: 0x7f11006b
			public const int m3_sys_motion_easing_standard_accelerate = 2131820651;
			
			// aapt resource value: 0x7f11006c
			public const int m3_sys_motion_easing_standard_decelerate = 2131820652;
			
			// aapt resource value: 0x7f11006d
			public const int material_clock_display_divider = 2131820653;
			
			// aapt resource value: 0x7f11006e
			public const int material_clock_toggle_content_description = 2131820654;
			
			// aapt resource value: 0x7f11006f
			public const int material_hour_24h_suffix = 2131820655;
			
			// aapt resource value: 0x7f110070
			public const int material_hour_selection = 2131820656;
			
			// aapt resource value: 0x7f110071
			public const int material_hour_suffix = 2131820657;
			
			// aapt resource value: 0x7f110072
			public const int material_minute_selection = 2131820658;
			
			// aapt resource value: 0x7f110073
			public const int material_minute_suffix = 2131820659;
			
			// aapt resource value: 0x7f110074
			public const int material_motion_easing_accelerated = 2131820660;
			
			// aapt resource value: 0x7f110075
			public const int material_motion_easing_decelerated = 2131820661;
			
			// aapt resource value: 0x7f110076
			public const int material_motion_easing_emphasized = 2131820662;
			
			// aapt resource value: 0x7f110077
			public const int material_motion_easing_linear = 2131820663;
			
			// aapt resource value: 0x7f110078
			public const int material_motion_easing_standard = 2131820664;
			
			// aapt resource value: 0x7f110079
			public const int material_slider_range_end = 2131820665;
			
			// aapt resource value: 0x7f11007a
			public const int material_slider_range_start = 2131820666;
			
			// aapt resource value: 0x7f11007b
			public const int material_slider_value = 2131820667;
			
			// aapt resource value: 0x7f11007c
			public const int material_timepicker_am = 2131820668;
			
			// aapt resource value: 0x7f11007d
			public const int material_timepicker_clock_mode_description = 2131820669;
			
			// aapt resource value: 0x7f11007e
			public const int material_timepicker_hour = 2131820670;
			
			// aapt resource value: 0x7f11007f
			public const int material_timepicker_minute = 2131820671;
			
			// aapt resource value: 0x7f110080
			public const int material_timepicker_pm = 2131820672;
			
			// aapt resource value: 0x7f110081
			public const int material_timepicker_select_time = 2131820673;
			
			// aapt resource value: 0x7f110082
			public const int material_timepicker_text_input_mode_description = 2131820674;
			
			// aapt resource value: 0x7f110083
			public const int mtrl_badge_numberless_content_description = 2131820675;
			
			// aapt resource value: 0x7f110084
			public const int mtrl_checkbox_button_icon_path_checked = 2131820676;
			
			// aapt resource value: 0x7f110085
			public const int mtrl_checkbox_button_icon_path_group_name = 2131820677;
			
			// aapt resource value: 0x7f110086
			public const int mtrl_checkbox_button_icon_path_indeterminate = 2131820678;
			
			// aapt resource value: 0x7f110087
			public const int mtrl_checkbox_button_icon_path_name = 2131820679;
			
			// aapt resource value: 0x7f110088
			public const int mtrl_checkbox_button_path_checked = 2131820680;
			
			// aapt resource value: 0x7f110089
			public const int mtrl_checkbox_button_path_group_name = 2131820681;
			
			// aapt resource value: 0x7f11008a
			public const int mtrl_checkbox_button_path_name = 2131820682;
			
			// aapt resource value: 0x7f11008b
			public const int mtrl_checkbox_button_path_unchecked = 2131820683;
			
			// aapt resource value: 0x7f11008c
			public const int mtrl_checkbox_state_description_checked = 2131820684;
			
			// aapt resource value: 0x7f11008d
			public const int mtrl_checkbox_state_description_indeterminate = 2131820685;
			
			// aapt resource value: 0x7f11008e
			public const int mtrl_checkbox_state_description_unchecked = 2131820686;
			
			// aapt resource value: 0x7f11008f
			public const int mtrl_chip_close_icon_content_description = 2131820687;
			
			// aapt resource value: 0x7f110090
			public const int mtrl_exceed_max_badge_number_content_description = 2131820688;
			
			// aapt resource value: 0x7f110091
			public const int mtrl_exceed_max_badge_number_suffix = 2131820689;
			
			// aapt resource value: 0x7f110092
			public const int mtrl_picker_a11y_next_month = 2131820690;
			
			// aapt resource value: 0x7f110093
			public const int mtrl_picker_a11y_prev_month = 2131820691;
			
			// aapt resource value: 0x7f110094
			public const int mtrl_picker_announce_current_range_selection = 2131820692;
			
			// aapt resource value: 0x7f110095
			public const int mtrl_picker_announce_current_selection = 2131820693;
			
			// aapt resource value: 0x7f110096
			public const int mtrl_picker_announce_current_selection_none = 2131820694;
			
			// aapt resource value: 0x7f110097
			public const int mtrl_picker_cancel = 2131820695;
			
			// aapt resource value: 0x7f110098
			public const int mtrl_picker_confirm = 2131820696;
			
			// aapt resource value: 0x7f110099
			public const int mtrl_picker_date_header_selected = 2131820697;
			
			// aapt resource value: 0x7f11009a
			public const int mtrl_picker_date_header_title = 2131820698;
			
			// aapt resource value: 0x7f11009b
			public const int mtrl_picker_date_header_unselected = 2131820699;
			
			// aapt resource value: 0x7f11009c
			public const int mtrl_picker_day_of_week_column_header = 2131820700;
			
			// aapt resource value: 0x7f11009d
			public const int mtrl_picker_end_date_description = 2131820701;
			
			// aapt resource value: 0x7f11009e
			public const int mtrl_picker_invalid_format = 2131820702;
			
			// aapt resource value: 0x7f11009f
			public const int mtrl_picker_invalid_format_example = 2131820703;
			
			// aapt resource value: 0x7f1100a0
			public const int mtrl_picker_invalid_format_use = 2131820704;
			
			// aapt resource value: 0x7f1100a1
			public const int mtrl_picker_invalid_range = 2131820705;
			
			// aapt resource value: 0x7f1100a2
			public const int mtrl_picker_navigate_to_current_year_description = 2131820706;
			
			// aapt resource value: 0x7f1100a3
			public const int mtrl_picker_navigate_to_year_description = 2131820707;
			
			// aapt resource value: 0x7f1100a4
			public const int mtrl_picker_out_of_range = 2131820708;
			
			// aapt resource value: 0x7f1100a5
			public const int mtrl_picker_range_header_only_end_selected = 2131820709;
			
			// aapt resource value: 0x7f1100a6
			public const int mtrl_picker_range_header_only_start_selected = 2131820710;
			
			// aapt resource value: 0x7f1100a7
			public const int mtrl_picker_range_header_selected = 2131820711;
			
			// aapt resource value: 0x7f1100a8
			public const int mtrl_picker_range_header_title = 2131820712;
			
			// aapt resource value: 0x7f1100a9
			public const int mtrl_picker_range_header_unselected = 2131820713;
			
			// aapt resource value: 0x7f1100aa
			public const int mtrl_picker_save = 2131820714;
			
			// aapt resource value: 0x7f1100ab
			public const int mtrl_picker_start_date_description = 2131820715;
			
			// aapt resource value: 0x7f1100ac
			public const int mtrl_picker_text_input_date_hint = 2131820716;
			
			// aapt resource value: 0x7f1100ad
			public const int mtrl_picker_text_input_date_range_end_hint = 2131820717;
			
			// aapt resource value: 0x7f1100ae
			public const int mtrl_picker_text_input_date_range_start_hint = 2131820718;
			
			// aapt resource value: 0x7f1100af
			public const int mtrl_picker_text_input_day_abbr = 2131820719;
			
			// aapt resource value: 0x7f1100b0
			public const int mtrl_picker_text_input_month_abbr = 2131820720;
			
			// aapt resource value: 0x7f1100b1
			public const int mtrl_picker_text_input_year_abbr = 2131820721;
			
			// aapt resource value: 0x7f1100b2
			public const int mtrl_picker_today_description = 2131820722;
			
			// aapt resource value: 0x7f1100b3
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131820723;
			
			// aapt resource value: 0x7f1100b4
			public const int mtrl_picker_toggle_to_day_selection = 2131820724;
			
			// aapt resource value: 0x7f1100b5
			public const int mtrl_picker_toggle_to_text_input_mode = 2131820725;
			
			// aapt resource value: 0x7f1100b6
			public const int mtrl_picker_toggle_to_year_selection = 2131820726;
			
			// aapt resource value: 0x7f1100b7
			public const int mtrl_switch_thumb_group_name = 2131820727;
			
			// aapt resource value: 0x7f1100b8
			public const int mtrl_switch_thumb_path_checked = 2131820728;
			
			// aapt resource value: 0x7f1100b9
			public const int mtrl_switch_thumb_path_morphing = 2131820729;
			
			// aapt resource value: 0x7f1100ba
			public const int mtrl_switch_thumb_path_name = 2131820730;
			
			// aapt resource value: 0x7f1100bb
			public const int mtrl_switch_thumb_path_pressed = 2131820731;
			
			// aapt resource value: 0x7f1100bc
			public const int mtrl_switch_thumb_path_unchecked = 2131820732;
			
			// aapt resource value: 0x7f1100bd
			public const int mtrl_switch_track_decoration_path = 2131820733;
			
			// aapt resource value: 0x7f1100be
			public const int mtrl_switch_track_path = 2131820734;
			
			// aapt resource value: 0x7f1100bf
			public const int mtrl_timepicker_cancel = 2131820735;
			
			// aapt resource value: 0x7f1100c0
			public const int mtrl_timepicker_confirm = 2131820736;
			
			// aapt resource value: 0x7f1100c1
			public const int not_set = 2131820737;
			
			// aapt resource value: 0x7f1100c2
			public const int navigation_drawer_open = 2131820738;
			
			// aapt resource value: 0x7f1100c3
			public const int password_toggle_content_description = 2131820739;
			
			// aapt resource value: 0x7f1100c4
			public const int path_password_eye = 2131820740;
			
			// aapt resource value: 0x7f1100c5
			public const int path_password_eye_mask_strike_through = 2131820741;
			
			// aapt resource value: 0x7f1100c6
			public const int path_password_eye_mask_visible = 2131820742;
			
			// aapt resource value: 0x7f1100c7
			public const int path_password_strike_through = 2131820743;
			
			// aapt resource value: 0x7f1100c8
			public const int preference_copied = 2131820744;
			
			// aapt resource value: 0x7f1100c9
			public const int project_id = 2131820745;
			
			// aapt resource value: 0x7f1100ca
			public const int search_menu_title = 2131820746;
			
			// aapt resource value: 0x7f1100cb
			public const int searchbar_scrolling_view_behavior = 2131820747;
			
			// aapt resource value: 0x7f1100cc
			public const int searchview_clear_text_content_description = 2131820748;
			
			// aapt resource value: 0x7f1100cd
			public const int searchview_navigation_content_description = 2131820749;
			
			// aapt resource value: 0x7f1100ce
			public const int side_sheet_accessibility_pane_title = 2131820750;
			
			// aapt resource value: 0x7f1100cf
			public const int side_sheet_behavior = 2131820751;
			
			// aapt resource value: 0x7f1100d0
			public const int status_bar_notification_info_overflow = 2131820752;
			
			// aapt resource value: 0x7f1100d1
			public const int strBottomLine = 2131820753;
			
			// aapt resource value: 0x7f1100d2
			public const int summary_collapsed_preference_list = 2131820754;
			
			// aapt resource value: 0x7f1100d3
			public const int title_en_route = 2131820755;
			
			// aapt resource value: 0x7f1100d4
			public const int title_pending = 2131820756;
			
			// aapt resource value: 0x7f1100d5
			public const int v7_preference_off = 2131820757;
			
			// aapt resource value: 0x7f1100d6
			public const int v7_preference_on = 2131820758;
			
			// aapt resource value: 0x7f1100d7
			public const int app_name_pilot = 2131820759;
			
			// aapt resource value: 0x7f1100d8
			public const int ApplicationTitle = 2131820760;
			
			// aapt resource value: 0x7f1100d9
			public const int options = 2131820761;
			
			// aapt resource value: 0x7f1100da
			public const int rideCanceledShort = 2131820762;
			
			// aapt resource value: 0x7f1100db
			public const int settings = 2131820763;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591

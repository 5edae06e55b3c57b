/*
 * Exposes localized text as static read-only string properties, one per resource key, covering
 * test names, test descriptions, tooltips, status labels and error prompts for disk, RAID,
 * keyboard, pointing-device, fan, video, memory and optical-drive checks. Every getter does the
 * same thing: it passes a fixed key literal and the class-level resourceCulture value to
 * ResourceManager.GetString and returns the result. Nothing is cached or computed here, so each
 * read is a fresh lookup, and the string's text is decided entirely by the resource entries for
 * that key. Most keys match their property names exactly. Where a key holds characters that are
 * illegal in a C# identifier, such as '/', '.', '|', '-' or ':', the property name uses
 * underscores instead, and only the literal inside the getter finds the entry.
 */
namespace Evritra.HardwareScanPlugin.Resources {
    
    
    public partial class Resources {
        
        /// <summary>
        /// The lookup happens on every read, because the getter keeps nothing. If resourceCulture
        /// changes between two reads, the second read can return text in another language. With the
        /// standard System.Resources.ResourceManager, a null culture means the current UI culture.
        /// A culture without this key falls back through parent cultures to the neutral resources.
        /// A key found in no resource set returns null instead of throwing, so callers that format
        /// or concatenate the value should allow for null.
        /// </summary>
        public static string PCIEXPRESS_EXTENDED_DIAGNOSTIC_DESCRIPTION {
            get {
                return ResourceManager.GetString("PCIEXPRESS_EXTENDED_DIAGNOSTIC_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// Quick and extended descriptions, here and for pointing devices, are separate entries
        /// tied only by their naming. No code links them, so adding a new device family means
        /// adding both keys and both properties by hand. Renaming this property does not change the
        /// key it reads, but renaming the literal without renaming the resource entry makes the
        /// getter return null.
        /// </summary>
        public static string PCIEXPRESS_QUICK_DIAGNOSTIC_DESCRIPTION {
            get {
                return ResourceManager.GetString("PCIEXPRESS_QUICK_DIAGNOSTIC_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string PHYSICAL_DISK {
            get {
                return ResourceManager.GetString("PHYSICAL_DISK", resourceCulture);
            }
        }
        
        public static string PHYSICAL_MEMORY {
            get {
                return ResourceManager.GetString("PHYSICAL_MEMORY", resourceCulture);
            }
        }
        
        /// <summary>
        /// PHYSICAL_DISK, PHYSICAL_MEMORY and PHYSICAL_SECTOR_SIZE share only a prefix. Each is a
        /// whole, separate key, and GetString never matches on prefixes, so one entry can't stand
        /// in for another.
        /// </summary>
        public static string PHYSICAL_SECTOR_SIZE {
            get {
                return ResourceManager.GetString("PHYSICAL_SECTOR_SIZE", resourceCulture);
            }
        }
        
        public static string PLATFORM {
            get {
                return ResourceManager.GetString("PLATFORM", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key contains '/', which a C# identifier can't hold, so the property replaces it with
        /// '_': "PLAY/PAUSE_MEDIA" becomes PLAY_PAUSE_MEDIA. To find or edit the entry in the
        /// resource file, search for the slash form. A search for the property name finds nothing
        /// there.
        /// </summary>
        public static string PLAY_PAUSE_MEDIA {
            get {
                return ResourceManager.GetString("PLAY/PAUSE_MEDIA", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal must match the resource entry exactly as written, character for
        /// character. The standard ResourceManager compares names case-sensitively unless
        /// IgnoreCase is set, so a change in spelling or case on either side makes this getter
        /// return null.
        /// </summary>
        public static string PLEASE_DOWNLOAD_AND_INSTALL_LASTEST_DRIVER_FROM_EVRITRA_WEBSITE {
            get {
                return ResourceManager.GetString("PLEASE_DOWNLOAD_AND_INSTALL_LASTEST_DRIVER_FROM_EVRITRA_WEBSITE", resourceCulture);
            }
        }
        
        /// <summary>
        /// This prompt and the next one are two independent entries with near-identical meaning.
        /// Editing or translating one leaves the other unchanged, and each call site uses whichever
        /// property it names. Both need an entry in every culture that should show localized text.
        /// </summary>
        public static string PLEASE_REMOVE_MEDIA_FROM_DRIVE_AND_CLOSE_IT {
            get {
                return ResourceManager.GetString("PLEASE_REMOVE_MEDIA_FROM_DRIVE_AND_CLOSE_IT", resourceCulture);
            }
        }
        
        public static string PLEASE_REMOVE_THE_MEDIA_IN_THE_DRIVE_AND_CLOSE_THE_DRIVE {
            get {
                return ResourceManager.GetString("PLEASE_REMOVE_THE_MEDIA_IN_THE_DRIVE_AND_CLOSE_THE_DRIVE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, this returns only the stored text. Any joining with other
        /// prompts, such as THEN_RESTART_THE_APPLICATION_AND_RUN_THE_TEST_AGAIN further down,
        /// happens at the call site and not in this class.
        /// </summary>
        public static string PLEASE_TRY_TO_RERUN_THE_APPLICATION_OR_REBOOT_THE_COMPUTER {
            get {
                return ResourceManager.GetString("PLEASE_TRY_TO_RERUN_THE_APPLICATION_OR_REBOOT_THE_COMPUTER", resourceCulture);
            }
        }
        
        public static string PLEASE_VERIFY_IF_THERE_IS_A_VALID_MEDIA_IN_THE_TRAY_AND_IT_IS_CLOSED {
            get {
                return ResourceManager.GetString("PLEASE_VERIFY_IF_THERE_IS_A_VALID_MEDIA_IN_THE_TRAY_AND_IT_IS_CLOSED", resourceCulture);
            }
        }
        
        /// <summary>
        /// POINTING_DEVICES is the bare label. The two keys after it add
        /// _EXTENDED_DIAGNOSTIC_DESCRIPTION and _QUICK_DIAGNOSTIC_DESCRIPTION suffixes and are read
        /// independently.
        /// </summary>
        public static string POINTING_DEVICES {
            get {
                return ResourceManager.GetString("POINTING_DEVICES", resourceCulture);
            }
        }
        
        public static string POINTING_DEVICES_EXTENDED_DIAGNOSTIC_DESCRIPTION {
            get {
                return ResourceManager.GetString("POINTING_DEVICES_EXTENDED_DIAGNOSTIC_DESCRIPTION", resourceCulture);
            }
        }

        public static string POINTING_DEVICES_QUICK_DIAGNOSTIC_DESCRIPTION {
            get {
                return ResourceManager.GetString("POINTING_DEVICES_QUICK_DIAGNOSTIC_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string POWER_ADAPTER_DISCONNECTED {
            get {
                return ResourceManager.GetString("POWER_ADAPTER_DISCONNECTED", resourceCulture);
            }
        }
        
        public static string PREVIOUS_TRACK {
            get {
                return ResourceManager.GetString("PREVIOUS_TRACK", resourceCulture);
            }
        }
        
        /// <summary>
        /// PRIMARY is a short, generic key. Because lookups use the whole string, it stays distinct
        /// from any longer key that happens to contain the same word.
        /// </summary>
        public static string PRIMARY {
            get {
                return ResourceManager.GetString("PRIMARY", resourceCulture);
            }
        }
        
        public static string PROBLEMS_WERE_DETECTED_WHILE_PERFORMING_OPERATIONS_IN_THE_VIDEO_CARD {
            get {
                return ResourceManager.GetString("PROBLEMS_WERE_DETECTED_WHILE_PERFORMING_OPERATIONS_IN_THE_VIDEO_CARD", resourceCulture);
            }
        }
        
        public static string PRODUCT_NAME {
            get {
                return ResourceManager.GetString("PRODUCT_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        /// The PS2_KEYBOARD_* block holds eight separate entries: a label, test name and
        /// description, two restore-failure messages, a fail message and a detected/not-detected
        /// status pair. A caller choosing between the two statuses by a condition needs both keys
        /// present, or that branch shows null.
        /// </summary>
        public static string PS2_KEYBOARD {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_COULD_NOT_RESTORE_SCANCODE_MESSAGE {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_COULD_NOT_RESTORE_SCANCODE_MESSAGE", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_COULD_NOT_RESTORE_TYPEMATIC_MESSAGE {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_COULD_NOT_RESTORE_TYPEMATIC_MESSAGE", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_DETECTED_STATUS {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_DETECTED_STATUS", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_FAIL_MESSAGE {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_FAIL_MESSAGE", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_NOT_DETECTED_STATUS {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_NOT_DETECTED_STATUS", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_TEST {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_TEST", resourceCulture);
            }
        }
        
        public static string PS2_KEYBOARD_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("PS2_KEYBOARD_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// The QUICK_* labels pair with *_TESTS_TOOLTIP keys through the shared stem only:
        /// QUICK_DISPLAY_INTERFACE with QUICK_DISPLAY_INTERFACE_TESTS_TOOLTIP, and so on through
        /// QUICK_TESTS. Each half of a pair can be missing on its own.
        /// </summary>
        public static string QUICK_DISPLAY_INTERFACE {
            get {
                return ResourceManager.GetString("QUICK_DISPLAY_INTERFACE", resourceCulture);
            }
        }
        
        public static string QUICK_DISPLAY_INTERFACE_TESTS_TOOLTIP {
            get {
                return ResourceManager.GetString("QUICK_DISPLAY_INTERFACE_TESTS_TOOLTIP", resourceCulture);
            }
        }
        
        public static string QUICK_FAN {
            get {
                return ResourceManager.GetString("QUICK_FAN", resourceCulture);
            }
        }
        
        public static string QUICK_FAN_TESTS_TOOLTIP {
            get {
                return ResourceManager.GetString("QUICK_FAN_TESTS_TOOLTIP", resourceCulture);
            }
        }
        
        public static string QUICK_KEYBOARD {
            get {
                return ResourceManager.GetString("QUICK_KEYBOARD", resourceCulture);
            }
        }
        
        public static string QUICK_KEYBOARD_TESTS_TOOLTIP {
            get {
                return ResourceManager.GetString("QUICK_KEYBOARD_TESTS_TOOLTIP", resourceCulture);
            }
        }
        
        public static string QUICK_RAID {
            get {
                return ResourceManager.GetString("QUICK_RAID", resourceCulture);
            }
        }
        
        public static string QUICK_RAID_TESTS_TOOLTIP {
            get {
                return ResourceManager.GetString("QUICK_RAID_TESTS_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        /// QUICK_RANDOM_PATTERN_TEST is its own key and does not reuse RANDOM_PATTERN_TEST further
        /// down. Changing the text of one leaves the other as it was.
        /// </summary>
        public static string QUICK_RANDOM_PATTERN_TEST {
            get {
                return ResourceManager.GetString("QUICK_RANDOM_PATTERN_TEST", resourceCulture);
            }
        }
        
        public static string QUICK_RANDOM_PATTERN_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("QUICK_RANDOM_PATTERN_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string QUICK_TESTS {
            get {
                return ResourceManager.GetString("QUICK_TESTS", resourceCulture);
            }
        }
        
        public static string QUICK_TESTS_TOOLTIP {
            get {
                return ResourceManager.GetString("QUICK_TESTS_TOOLTIP", resourceCulture);
            }
        }
        
        public static string RADIO_ENABLED_TEST {
            get {
                return ResourceManager.GetString("RADIO_ENABLED_TEST", resourceCulture);
            }
        }
        
        public static string RADIO_ENABLED_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("RADIO_ENABLED_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// The RAID_* block mixes plain labels (RAID, RAID_ATTACHED_DRIVES, RAID_LEVEL) with
        /// messages and a test name/description pair. The getters don't separate them; each is just
        /// a key lookup.
        /// </summary>
        public static string RAID {
            get {
                return ResourceManager.GetString("RAID", resourceCulture);
            }
        }
        
        public static string RAID_ATTACHED_DRIVES {
            get {
                return ResourceManager.GetString("RAID_ATTACHED_DRIVES", resourceCulture);
            }
        }
        
        public static string RAID_LEVEL {
            get {
                return ResourceManager.GetString("RAID_LEVEL", resourceCulture);
            }
        }
        
        public static string RAID_MAYBE_THE_SATA_MODE_IS_NOT_SET_TO_RAID {
            get {
                return ResourceManager.GetString("RAID_MAYBE_THE_SATA_MODE_IS_NOT_SET_TO_RAID", resourceCulture);
            }
        }
        
        public static string RAID_NOT_SUPPORTED_LOGICAL_DRIVE_WILL_BE_SKIPPED {
            get {
                return ResourceManager.GetString("RAID_NOT_SUPPORTED_LOGICAL_DRIVE_WILL_BE_SKIPPED", resourceCulture);
            }
        }
        
        public static string RAID_STATUS_TEST {
            get {
                return ResourceManager.GetString("RAID_STATUS_TEST", resourceCulture);
            }
        }
        
        public static string RAID_STATUS_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("RAID_STATUS_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string RANDOM_NUMBER_SEQUENCE_TEST {
            get {
                return ResourceManager.GetString("RANDOM_NUMBER_SEQUENCE_TEST", resourceCulture);
            }
        }
        
        public static string RANDOM_NUMBER_SEQUENCE_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("RANDOM_NUMBER_SEQUENCE_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// There are three related keys: RANDOM_PATTERN, RANDOM_PATTERN_TEST and
        /// RANDOM_PATTERN_TEST_DESCRIPTION. They are distinct entries, so a label and a test title
        /// may differ in any language.
        /// </summary>
        public static string RANDOM_PATTERN {
            get {
                return ResourceManager.GetString("RANDOM_PATTERN", resourceCulture);
            }
        }
        
        public static string RANDOM_PATTERN_TEST {
            get {
                return ResourceManager.GetString("RANDOM_PATTERN_TEST", resourceCulture);
            }
        }
        
        public static string RANDOM_PATTERN_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("RANDOM_PATTERN_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string RANDOM_SEEK_TEST {
            get {
                return ResourceManager.GetString("RANDOM_SEEK_TEST", resourceCulture);
            }
        }
        
        public static string RANDOM_SEEK_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("RANDOM_SEEK_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string READ_AND_COMPARE_TEST {
            get {
                return ResourceManager.GetString("READ_AND_COMPARE_TEST", resourceCulture);
            }
        }
        
        public static string READ_AND_COMPARE_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("READ_AND_COMPARE_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string READ_ERROR_DETECTED {
            get {
                return ResourceManager.GetString("READ_ERROR_DETECTED", resourceCulture);
            }
        }
        
        public static string READ_OPERATION_FAILED {
            get {
                return ResourceManager.GetString("READ_OPERATION_FAILED", resourceCulture);
            }
        }
        
        public static string READ_VERIFICATION_FAILED {
            get {
                return ResourceManager.GetString("READ_VERIFICATION_FAILED", resourceCulture);
            }
        }
        
        public static string READING_SECTOR {
            get {
                return ResourceManager.GetString("READING_SECTOR", resourceCulture);
            }
        }
        
        /// <summary>
        /// This getter returns the stored text unchanged and inserts no number. Any minute count
        /// shown with it is added by the caller, which must match whatever layout the entry
        /// expects.
        /// </summary>
        public static string REMAINING_MINUTES {
            get {
                return ResourceManager.GetString("REMAINING_MINUTES", resourceCulture);
            }
        }
        
        public static string REMOVE_MEDIA {
            get {
                return ResourceManager.GetString("REMOVE_MEDIA", resourceCulture);
            }
        }
        
        /// <summary>
        /// RESERVED and RESERVED_KEYCODE are separate keys, so each can be localized differently.
        /// </summary>
        public static string RESERVED {
            get {
                return ResourceManager.GetString("RESERVED", resourceCulture);
            }
        }
        
        public static string RESERVED_KEYCODE {
            get {
                return ResourceManager.GetString("RESERVED_KEYCODE", resourceCulture);
            }
        }
        
        public static string RESOURCE_TYPE_DISPLAY {
            get {
                return ResourceManager.GetString("RESOURCE_TYPE_DISPLAY", resourceCulture);
            }
        }
        
        /// <summary>
        /// The property is RESOURCES, all capitals, inside the class Resources. C# names are
        /// case-sensitive, so this does not clash with the rule that a member can't share its
        /// enclosing type's name.
        /// </summary>
        public static string RESOURCES {
            get {
                return ResourceManager.GetString("RESOURCES", resourceCulture);
            }
        }
        
        public static string RIGHT_ARROW {
            get {
                return ResourceManager.GetString("RIGHT_ARROW", resourceCulture);
            }
        }
        
        public static string ROTATION_RATE {
            get {
                return ResourceManager.GetString("ROTATION_RATE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two RUNNING_CHECK_CONSISTENCY_* messages share a stem but are independent entries.
        /// The getters do nothing to keep them consistent with each other.
        /// </summary>
        public static string RUNNING_CHECK_CONSISTENCY_ON_LOGICAL_DRIVE {
            get {
                return ResourceManager.GetString("RUNNING_CHECK_CONSISTENCY_ON_LOGICAL_DRIVE", resourceCulture);
            }
        }
        
        public static string RUNNING_CHECK_CONSISTENCY_WILL_BE_SKIPPED {
            get {
                return ResourceManager.GetString("RUNNING_CHECK_CONSISTENCY_WILL_BE_SKIPPED", resourceCulture);
            }
        }
        
        public static string SCREEN_SIZE {
            get {
                return ResourceManager.GetString("SCREEN_SIZE", resourceCulture);
            }
        }
        
        public static string SEEK_ERROR_DETECTED {
            get {
                return ResourceManager.GetString("SEEK_ERROR_DETECTED", resourceCulture);
            }
        }
        
        public static string SELECT_MEDIA {
            get {
                return ResourceManager.GetString("SELECT_MEDIA", resourceCulture);
            }
        }
        
        public static string SELF_TEST_ABORTED_BY_EXTERNAL_FACTOR {
            get {
                return ResourceManager.GetString("SELF_TEST_ABORTED_BY_EXTERNAL_FACTOR", resourceCulture);
            }
        }
        
        public static string SENSORS {
            get {
                return ResourceManager.GetString("SENSORS", resourceCulture);
            }
        }
        
        public static string SERIAL {
            get {
                return ResourceManager.GetString("SERIAL", resourceCulture);
            }
        }
        
        /// <summary>
        /// SHORT_SELF_TEST and SHORT_SELF_TEST_DESCRIPTION follow the same name/description pairing
        /// used by the SIGNAL_STRENGTH, SMART_STATUS, SMART_WEAROUT, STRESS and TARGETED_READ keys
        /// below.
        /// </summary>
        public static string SHORT_SELF_TEST {
            get {
                return ResourceManager.GetString("SHORT_SELF_TEST", resourceCulture);
            }
        }
        
        public static string SHORT_SELF_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("SHORT_SELF_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string SIGNAL_STRENGTH_TEST {
            get {
                return ResourceManager.GetString("SIGNAL_STRENGTH_TEST", resourceCulture);
            }
        }
        
        public static string SIGNAL_STRENGTH_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("SIGNAL_STRENGTH_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string SINGLE_DRIVE_RAID_SET {
            get {
                return ResourceManager.GetString("SINGLE_DRIVE_RAID_SET", resourceCulture);
            }
        }
        
        public static string SIZE {
            get {
                return ResourceManager.GetString("SIZE", resourceCulture);
            }
        }
        
        public static string SLEEP_KEY {
            get {
                return ResourceManager.GetString("SLEEP_KEY", resourceCulture);
            }
        }
        
        /// <summary>
        /// SMART_DISABLED, SMART_ENABLED and SMART_NOT_SUPPORTED form a set of three states. A
        /// caller that picks one needs all three present in each culture, or one state shows as
        /// null.
        /// </summary>
        public static string SMART_DISABLED {
            get {
                return ResourceManager.GetString("SMART_DISABLED", resourceCulture);
            }
        }
        
        public static string SMART_ENABLED {
            get {
                return ResourceManager.GetString("SMART_ENABLED", resourceCulture);
            }
        }
        
        public static string SMART_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("SMART_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        public static string SMART_STATUS_TEST {
            get {
                return ResourceManager.GetString("SMART_STATUS_TEST", resourceCulture);
            }
        }
        
        public static string SMART_STATUS_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("SMART_STATUS_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string SMART_WEAROUT_TEST {
            get {
                return ResourceManager.GetString("SMART_WEAROUT_TEST", resourceCulture);
            }
        }
        
        public static string SMART_WEAROUT_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("SMART_WEAROUT_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string SPACEBAR {
            get {
                return ResourceManager.GetString("SPACEBAR", resourceCulture);
            }
        }
        
        public static string SPEC_VERSION {
            get {
                return ResourceManager.GetString("SPEC_VERSION", resourceCulture);
            }
        }
        
        public static string SPEED {
            get {
                return ResourceManager.GetString("SPEED", resourceCulture);
            }
        }
        
        public static string STATUS {
            get {
                return ResourceManager.GetString("STATUS", resourceCulture);
            }
        }
        
        public static string STOP_MEDIA {
            get {
                return ResourceManager.GetString("STOP_MEDIA", resourceCulture);
            }
        }
        
        public static string STORAGE {
            get {
                return ResourceManager.GetString("STORAGE", resourceCulture);
            }
        }
        
        public static string STRESS_TEST {
            get {
                return ResourceManager.GetString("STRESS_TEST", resourceCulture);
            }
        }
        
        public static string STRESS_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("STRESS_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// The SUPPORTED_* keys hold label text only. Any list of chunk sizes, features,
        /// interfaces, RAID levels or standards displayed with them comes from elsewhere.
        /// </summary>
        public static string SUPPORTED_CHUNK_SIZES {
            get {
                return ResourceManager.GetString("SUPPORTED_CHUNK_SIZES", resourceCulture);
            }
        }
        
        public static string SUPPORTED_FEATURES {
            get {
                return ResourceManager.GetString("SUPPORTED_FEATURES", resourceCulture);
            }
        }
        
        public static string SUPPORTED_INTERFACES {
            get {
                return ResourceManager.GetString("SUPPORTED_INTERFACES", resourceCulture);
            }
        }
        
        public static string SUPPORTED_RAID_LEVELS {
            get {
                return ResourceManager.GetString("SUPPORTED_RAID_LEVELS", resourceCulture);
            }
        }
        
        public static string SUPPORTED_STANDARDS {
            get {
                return ResourceManager.GetString("SUPPORTED_STANDARDS", resourceCulture);
            }
        }
        
        public static string TARGETED_READ_TEST {
            get {
                return ResourceManager.GetString("TARGETED_READ_TEST", resourceCulture);
            }
        }
        
        public static string TARGETED_READ_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("TARGETED_READ_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up the key "TB" exactly. As with every entry, the text is whatever the resource
        /// holds for the active culture.
        /// </summary>
        public static string TB {
            get {
                return ResourceManager.GetString("TB", resourceCulture);
            }
        }
        
        public static string TEMPERATURE {
            get {
                return ResourceManager.GetString("TEMPERATURE", resourceCulture);
            }
        }
        
        public static string TEST_ABORTED_BECAUSE_A_SYSTEM_EVENT_THAT_COULD_COMPROMISE_THE_OUTCOME_HAS_HAPPENED {
            get {
                return ResourceManager.GetString("TEST_ABORTED_BECAUSE_A_SYSTEM_EVENT_THAT_COULD_COMPROMISE_THE_OUTCOME_HAS_HAPPENED", resourceCulture);
            }
        }
        
        public static string TEST_CANCELLED_BECAUSE_AN_INCONSISTENCY_WAS_DETECTED_DURING_IDENTIFICATION {
            get {
                return ResourceManager.GetString("TEST_CANCELLED_BECAUSE_AN_INCONSISTENCY_WAS_DETECTED_DURING_IDENTIFICATION", resourceCulture);
            }
        }
        
        public static string TEST_CANCELLED_BECAUSE_AN_INCONSISTENCY_WAS_DETECTED_IN_A_PREVIOUS_TEST {
            get {
                return ResourceManager.GetString("TEST_CANCELLED_BECAUSE_AN_INCONSISTENCY_WAS_DETECTED_IN_A_PREVIOUS_TEST", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key contains '.' and '|', which aren't legal in identifiers, so each becomes '_'.
        /// For example, "CONFIRMATION._|SEE" turns into CONFIRMATION___SEE, with three underscores.
        /// Search the resource file for the literal below, not the property name.
        /// </summary>
        public static string TEST_CANCELLED_NOT_TO_FORMAT_OR_BURN_YOUR_MEDIA_WITHOUT_YOUR_CONFIRMATION___SEE_HELP_TO_CHECK_HOW_TO_FORCE_FORMAT_OR_BURN {
            get {
                return ResourceManager.GetString("TEST_CANCELLED_NOT_TO_FORMAT_OR_BURN_YOUR_MEDIA_WITHOUT_YOUR_CONFIRMATION._|SEE_HELP_TO_CHECK_HOW_TO_FORCE_FORMAT_OR_BURN", resourceCulture);
            }
        }
        
        public static string TEST_COULD_NOT_BE_COMPLETED {
            get {
                return ResourceManager.GetString("TEST_COULD_NOT_BE_COMPLETED", resourceCulture);
            }
        }
        
        public static string TEST_DOESNT_SUPPORT_RAID_LEVEL {
            get {
                return ResourceManager.GetString("TEST_DOESNT_SUPPORT_RAID_LEVEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends with '.', and the property ends with '_' in its place.
        /// "TEST_EXECUTED_WITH_SUCCESS." is the name stored in the resource file.
        /// </summary>
        public static string TEST_EXECUTED_WITH_SUCCESS_ {
            get {
                return ResourceManager.GetString("TEST_EXECUTED_WITH_SUCCESS.", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three TEST_FAILED_* fan messages, above maximum, below minimum and cannot set full
        /// speed, are separate entries. TEST_HAS_SUCCEEDED_WITH_THE_FOLLOWING_FAN_SPEED below is a
        /// fourth. This class inserts no speed value into any of them.
        /// </summary>
        public static string TEST_FAILED_CURRENT_FAN_SPEED_ABOVE_THE_MAXIMUM_THRESHOLD {
            get {
                return ResourceManager.GetString("TEST_FAILED_CURRENT_FAN_SPEED_ABOVE_THE_MAXIMUM_THRESHOLD", resourceCulture);
            }
        }
        
        public static string TEST_FAILED_CURRENT_FAN_SPEED_BELOW_THE_MINIMUM_THRESHOLD {
            get {
                return ResourceManager.GetString("TEST_FAILED_CURRENT_FAN_SPEED_BELOW_THE_MINIMUM_THRESHOLD", resourceCulture);
            }
        }
        
        public static string TEST_FAILED_NOT_POSSIBLE_TO_SET_THE_FAN_TO_FULL_SPEED {
            get {
                return ResourceManager.GetString("TEST_FAILED_NOT_POSSIBLE_TO_SET_THE_FAN_TO_FULL_SPEED", resourceCulture);
            }
        }
        
        public static string TEST_FINISHED_WITH_TIMEOUT {
            get {
                return ResourceManager.GetString("TEST_FINISHED_WITH_TIMEOUT", resourceCulture);
            }
        }
        
        public static string TEST_HAS_SUCCEEDED_WITH_THE_FOLLOWING_FAN_SPEED {
            get {
                return ResourceManager.GetString("TEST_HAS_SUCCEEDED_WITH_THE_FOLLOWING_FAN_SPEED", resourceCulture);
            }
        }
        
        public static string TEST_NOT_SUPPORTED_IN_EXTERNAL_DEVICE {
            get {
                return ResourceManager.GetString("TEST_NOT_SUPPORTED_IN_EXTERNAL_DEVICE", resourceCulture);
            }
        }
        
        public static string TEST_NOT_SUPPORTED_IN_SSD {
            get {
                return ResourceManager.GetString("TEST_NOT_SUPPORTED_IN_SSD", resourceCulture);
            }
        }
        
        public static string TEST_NOT_SUPPORTED_IN_THIS_DEVICE {
            get {
                return ResourceManager.GetString("TEST_NOT_SUPPORTED_IN_THIS_DEVICE", resourceCulture);
            }
        }
        
        /// <summary>
        /// TEST_RESULT_CANCELLED, TEST_RESULT_COMPLETED and TEST_RESULT_NA are three independent
        /// outcome labels, each read with its own key.
        /// </summary>
        public static string TEST_RESULT_CANCELLED {
            get {
                return ResourceManager.GetString("TEST_RESULT_CANCELLED", resourceCulture);
            }
        }
        
        public static string TEST_RESULT_COMPLETED {
            get {
                return ResourceManager.GetString("TEST_RESULT_COMPLETED", resourceCulture);
            }
        }
        
        public static string TEST_RESULT_NA {
            get {
                return ResourceManager.GetString("TEST_RESULT_NA", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key has "NOW._PLEASE" and a trailing '.'. In the property name these become
        /// "NOW__PLEASE", with two underscores, and a trailing '_'. The dotted literal is what must
        /// exist in the resource file.
        /// </summary>
        public static string TEST_WAS_CANCELLED_BECAUSE_THE_OPTICAL_DRIVE_IS_BUSY_RIGHT_NOW__PLEASE_TRY_AGAIN_LATER_ {
            get {
                return ResourceManager.GetString("TEST_WAS_CANCELLED_BECAUSE_THE_OPTICAL_DRIVE_IS_BUSY_RIGHT_NOW._PLEASE_TRY_AGAIN_LATER.", resourceCulture);
            }
        }
        
        public static string TEST_WAS_CANCELLED_BECAUSE_THERE_IS_AN_ERROR_ON_THE_MEDIA_OR_THERE_IS_NO_MEDIA_INSERTED {
            get {
                return ResourceManager.GetString("TEST_WAS_CANCELLED_BECAUSE_THERE_IS_AN_ERROR_ON_THE_MEDIA_OR_THERE_IS_NO_MEDIA_INSERTED", resourceCulture);
            }
        }
        
        public static string TEST_WAS_EXECUTED_ON_VIDEO_CARD {
            get {
                return ResourceManager.GetString("TEST_WAS_EXECUTED_ON_VIDEO_CARD", resourceCulture);
            }
        }
        
        public static string TEST_WAS_NOT_EXECUTED_ON_VIDEO_CARD {
            get {
                return ResourceManager.GetString("TEST_WAS_NOT_EXECUTED_ON_VIDEO_CARD", resourceCulture);
            }
        }
        
        public static string TESTING_PATTERN {
            get {
                return ResourceManager.GetString("TESTING_PATTERN", resourceCulture);
            }
        }
        
        public static string TESTING_SURFACE {
            get {
                return ResourceManager.GetString("TESTING_SURFACE", resourceCulture);
            }
        }
        
        public static string TEXTURE_PIPELINE_TEST {
            get {
                return ResourceManager.GetString("TEXTURE_PIPELINE_TEST", resourceCulture);
            }
        }
        
        public static string TEXTURE_PIPELINE_TEST_DESCRIPTION {
            get {
                return ResourceManager.GetString("TEXTURE_PIPELINE_TEST_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key has two kinds of substitution. "._|" becomes "___" between the two sentences,
        /// and each '-' becomes '_', so "RE-RUN" appears as RE_RUN and "BUILT-IN" as BUILT_IN. The
        /// literal keeps the original characters and is the only form the resource file recognizes.
        /// </summary>
        public static string THE_TEST_DETECTED_USER_INTERVENTION_WHILE_RUNNING___PLEASE_RE_RUN_THE_TEST_WITHTOUT_TOUCHING_ANY_ATTACHED_OR_BUILT_IN_KEYBOARD_OR_POINTING_DEVICE_WHILE_THE_TEST_IS_RUNNING {
            get {
                return ResourceManager.GetString("THE_TEST_DETECTED_USER_INTERVENTION_WHILE_RUNNING._|PLEASE_RE-RUN_THE_TEST_WITHTOUT_TOUCHING_ANY_ATTACHED_OR_BUILT-IN_KEYBOARD_OR_POINTING_DEVICE_WHILE_THE_TEST_IS_RUNNING", resourceCulture);
            }
        }
        
        /// <summary>
        /// The first THE_TEST_WAS_ABORTED_* key has no punctuation, so its property name and key
        /// match exactly. The three after it don't.
        /// </summary>
        public static string THE_TEST_WAS_ABORTED_BECAUSE_IT_MAY_HAVE_SUFFERED_EXTERNAL_INTERFERENCE {
            get {
                return ResourceManager.GetString("THE_TEST_WAS_ABORTED_BECAUSE_IT_MAY_HAVE_SUFFERED_EXTERNAL_INTERFERENCE", resourceCulture);
            }
        }
        
        /// <summary>
        /// In this key and the next two, "._" between sentences appears as "__" in the property
        /// name. For example, "INTERFERENCE._PLEASE" becomes INTERFERENCE__PLEASE. Edit the literal
        /// form in resources.
        /// </summary>
        public static string THE_TEST_WAS_ABORTED_BECAUSE_IT_SUFFERED_EXTERNAL_INTERFERENCE__PLEASE_RUN_THE_TEST_AGAIN_ENSURING_IT_RECEIVES_NO_EXTERNAL_INTERFERENCE {
            get {
                return ResourceManager.GetString("THE_TEST_WAS_ABORTED_BECAUSE_IT_SUFFERED_EXTERNAL_INTERFERENCE._PLEASE_RUN_THE_TEST_AGAIN_ENSURING_IT_RECEIVES_NO_EXTERNAL_INTERFERENCE", resourceCulture);
            }
        }
        
        public static string THE_TEST_WAS_ABORTED_BECAUSE_THE_RECOMMENDATION_TO_EXECUTE_THE_TEST_WAS_NOT_PERFORMED__PLEASE_RERUN_THE_TEST_FOLLOWING_CORRECTLY_THE_TEST_RECOMMENDATION {
            get {
                return ResourceManager.GetString("THE_TEST_WAS_ABORTED_BECAUSE_THE_RECOMMENDATION_TO_EXECUTE_THE_TEST_WAS_NOT_PERFORMED._PLEASE_RERUN_THE_TEST_FOLLOWING_CORRECTLY_THE_TEST_RECOMMENDATION", resourceCulture);
            }
        }
        
        public static string THE_TEST_WAS_ABORTED_BECAUSE_THE_TRAY_WAS_OPENED_DURING_THE_TEST_RUN__PLEASE_RERUN_THE_TEST_WITHOUT_OPENING_THE_TRAY {
            get {
                return ResourceManager.GetString("THE_TEST_WAS_ABORTED_BECAUSE_THE_TRAY_WAS_OPENED_DURING_THE_TEST_RUN._PLEASE_RERUN_THE_TEST_WITHOUT_OPENING_THE_TRAY", resourceCulture);
            }
        }
        
        /// <summary>
        /// This continuation sentence is a separate entry from the PLEASE_* prompts above. Any
        /// joining of the two happens outside this getter.
        /// </summary>
        public static string THEN_RESTART_THE_APPLICATION_AND_RUN_THE_TEST_AGAIN {
            get {
                return ResourceManager.GetString("THEN_RESTART_THE_APPLICATION_AND_RUN_THE_TEST_AGAIN", resourceCulture);
            }
        }
        
        public static string THERMAL_PROTECTION_TRIGGERED {
            get {
                return ResourceManager.GetString("THERMAL_PROTECTION_TRIGGERED", resourceCulture);
            }
        }
        
        public static string THRESHOLD_TEMPERATURE_REACHED {
            get {
                return ResourceManager.GetString("THRESHOLD_TEMPERATURE_REACHED", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends with ':', and the property ends with '_' in its place. "TOGGLE_KEYS:" is
        /// the entry name, so a lookup written with the underscore form elsewhere would return
        /// null.
        /// </summary>
        public static string TOGGLE_KEYS_ {
            get {
                return ResourceManager.GetString("TOGGLE_KEYS:", resourceCulture);
            }
        }
        
        public static string TOO_MANY_BAD_SECTORS_FOUND {
            get {
                return ResourceManager.GetString("TOO_MANY_BAD_SECTORS_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TOTAL_* keys form failed/tested pairs for mathematical operations, patterns and
        /// surfaces, plus TOTAL_MEMORY_TESTED. Each getter returns only the label, and the counts
        /// are supplied by callers.
        /// </summary>
        public static string TOTAL_MATHEMATICAL_OPERATIONS_FAILED {
            get {
                return ResourceManager.GetString("TOTAL_MATHEMATICAL_OPERATIONS_FAILED", resourceCulture);
            }
        }
        
        public static string TOTAL_MATHEMATICAL_OPERATIONS_TESTED {
            get {
                return ResourceManager.GetString("TOTAL_MATHEMATICAL_OPERATIONS_TESTED", resourceCulture);
            }
        }
        
        public static string TOTAL_MEMORY_TESTED {
            get {
                return ResourceManager.GetString("TOTAL_MEMORY_TESTED", resourceCulture);
            }
        }
        
        public static string TOTAL_PATTERNS_FAILED {
            get {
                return ResourceManager.GetString("TOTAL_PATTERNS_FAILED", resourceCulture);
            }
        }
        
        public static string TOTAL_PATTERNS_TESTED {
            get {
                return ResourceManager.GetString("TOTAL_PATTERNS_TESTED", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like the TOTAL_* keys above it, this is the last of the failed/tested labels. It is a
        /// plain lookup that returns whatever the active culture's resources hold for
        /// "TOTAL_SURFACES_FAILED", or null if that key is absent everywhere.
        /// </summary>
        public static string TOTAL_SURFACES_FAILED {
            get {
                return ResourceManager.GetString("TOTAL_SURFACES_FAILED", resourceCulture);
            }
        }
    }
}

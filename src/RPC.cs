/*
 * Assigns numeric ids to remote procedure calls, grouped by direction. Requests from the Unity
 * client to the host use 0 to 80. An acknowledgement the client sends for forwarding to other
 * clients uses 100. Messages from the host to a client use 101 to 152. A host message to all
 * clients uses 200. PropertyFlags gives each object property its own bit, so one uint can mark
 * several properties at once. These are plain constants and nothing here checks for duplicates, so
 * a new id must take a number unused in its group.
 */
namespace VALSANO.SceneFusion
{
    // Remote procedure call IDs        
    internal class RPC 
    {
        // Sent from Unity client to host
        //
        public const uint REQUEST_MOVE                  = 0;
        /// <summary>
        /// The client-to-host ids climb by one from REQUEST_MOVE at 0 to 80. The next free value
        /// above this block is 81, below the 100 used by the forwarded group.
        /// </summary>
        public const uint REQUEST_SPAWN                 = 1;
        public const uint REQUEST_DELETE                = 2;
        public const uint REQUEST_LOCK                  = 3;
        public const uint REQUEST_UNLOCK                = 4;
        public const uint REQUEST_NAME_CHANGE           = 5;
        public const uint REQUEST_PROPERTY_CHANGE       = 6;
        public const uint REQUEST_LIGHTING_CHANGE       = 7;
        public const uint REQUEST_NEW_SCENE             = 8;
        public const uint SET_USERNAME                  = 9;
        public const uint SET_USER_COLOR                = 10;
        public const uint REQUEST_TAG_CHANGE            = 11;
        public const uint REQUEST_LAYER_CHANGE          = 12;
        public const uint REQUEST_STATIC_CHANGE         = 13;
        public const uint REQUEST_ARRAY_SIZE_CHANGE     = 14;
        public const uint REQUEST_SCENE_CHANGE          = 15;
        public const uint REQUEST_ENABLED_CHANGE        = 16;
        public const uint REQUEST_NEW_TERRAIN           = 17;
        public const uint REQUEST_TERRAIN_CHANGE        = 18;
        public const uint START_TERRAIN_UPLOAD          = 19;
        public const uint UPLOAD_TERRAIN_SEGMENT        = 20;
        public const uint UPLOAD_TERRAIN_DIFF           = 21;
        public const uint REQUEST_FLATTEN_HEIGHTMAP     = 22;
        public const uint REQUEST_HEIGHTMAP_RESOLUTION_CHANGE = 23;
        public const uint ACKNOWLEDGE_HEIGHTMAP_RESOLUTION = 24;
        public const uint REQUEST_BUILD_LIGHTMAPS_CHANGE = 25;
        public const uint REQUEST_SPLAT_MAP_RESOLUTION_CHANGE = 26;
        public const uint ACKNOWLEDGE_SPLAT_MAP_RESOLUTION = 27;
        public const uint REQUEST_ADD_COMPONENT = 28;
        public const uint REQUEST_REMOVE_COMPONENT = 29;
        public const uint REQUEST_DETAIL_RESOLUTION_CHANGE = 30;
        public const uint ACKNOWLEDGE_DETAIL_RESOLUTION = 31;
        public const uint UPLOAD_TERRAIN_PALETTE = 32;
        public const uint SET_CAMERA_POSITION = 33;
        public const uint SET_CAMERA_ROTATION = 34;
        public const uint SET_DRAG_OBJECT_PATH = 35;
        public const uint SET_DRAG_OBJECT_POSITION = 36;
        public const uint SET_PROJECTOR_ENABLED = 37;
        public const uint SET_BRUSH_ID = 38;
        public const uint SET_BRUSH_SIZE = 39;
        public const uint SET_PROJECTOR_POSITION = 40;
        public const uint SET_PROJECTOR_ORTHOGRAPHIC_SIZE = 41;
        public const uint SET_PPROJECTOR_ASPECT_RATIO = 42;
        public const uint REQUEST_ICON_CHANGE = 43;
        public const uint CHAT = 44;
        public const uint TEMPORARY_HOST_DICONNECT = 45;
        public const uint SET_SCENE_VIEW_PIVOT = 46;
        public const uint SET_SCENE_VIEW_SIZE = 47;
        public const uint SET_SCENE_VIEW_ORTHOGRAPHIC = 48;
        public const uint MARK_SCENE_UPLOADED = 49;
        public const uint REQUEST_SHUTDOWN = 50;
        public const uint REQUEST_NAVIGATION_CHANGE = 51;
        public const uint REQUEST_NAV_MESH_AREA_CHANGE = 52;
        public const uint REQUEST_NAV_MESH_AREA_SETTING_CHANGE = 53;
        public const uint UPLOAD_NAV_MESH_AREA_SETTING = 54;
        public const uint REQUEST_OCCLUSION_CHANGE = 55;
        public const uint SET_2D_MODE = 56;
        public const uint REQUEST_CHAT_HISTORY = 57;
        public const uint REQUEST_TERRAIN_PALETTE_CHANGE = 58;
        public const uint REQUEST_ADD_TERRAIN_PALETTE = 59;
        public const uint REQUEST_REMOVE_TERRAIN_PALETTE = 60;
        public const uint REQUEST_CHILD_INDEX_CHANGE = 61;
        public const uint REQUEST_PARENT_CHANGE = 62;
        public const uint ACKNOWLEDGE_CHILD = 63;
        public const uint SET_VR_MODE = 64;
        public const uint SET_VR_TRANSFORM = 65;
        public const uint SET_DEVICE_TYPE = 66;
        public const uint UPLOAD_SCENE_ASSET = 67;
        public const uint REQUEST_SCENE_ASSET = 68;
        public const uint REQUEST_PREFAB_INSTANCE_ROOT_ID_CHANGE = 69;
        public const uint REQUEST_FAST_SPAWN = 70;
        public const uint REQUEST_UPLOAD_COMPONENT = 71;
        public const uint REQUEST_TERRAIN_DATA = 72;
        /// <summary>
        /// No constant uses 73. BEGIN_UPLOAD and UPLOAD_SEGMENT follow at 74 and 75.
        /// </summary>
        public const uint BEGIN_UPLOAD = 74;
        public const uint UPLOAD_SEGMENT = 75;
        public const uint REQUEST_CREATE_CUSTOM_PROPERTY = 76;
        public const uint REQUEST_CHANGE_CUSTOM_PROPERTY = 77;
        public const uint REQUEST_REMOVE_CUSTOM_PROPERTY = 78;
        public const uint REQUEST_LOCK_CUSTOM_PROPERTY = 79;
        /// <summary>
        /// The highest client-to-host id. Values 81 to 99 are unassigned.
        /// </summary>
        public const uint REQUEST_UNLOCK_CUSTOM_PROPERTY = 80;
        
        // Sent from Unity client and directly forwarded to clients
        //
        public const uint ACKNOWLEDGE_LOCK              = 100;

        // Sent from host to Unity client
        //
        public const uint REMOVE_SCENE                  = 101;
        /// <summary>
        /// The host-to-client ids run without gaps from REMOVE_SCENE at 101 to 152, directly after
        /// the forwarded acknowledgement at 100.
        /// </summary>
        public const uint REJECT_SPAWN                  = 102;
        public const uint SPAWN                         = 103;
        public const uint START_TERRAIN_DOWNLOAD        = 104;
        public const uint DOWNLOAD_TERRAIN_SEGMENT      = 105;
        public const uint DOWNLOAD_TERRAIN_DIFF         = 106;
        public const uint ACKNOWLEDGE_HEIGHTMAP_DIFF    = 107;
        public const uint SET_TERRAIN_PALETTE           = 108;
        public const uint FLATTEN_HEIGHTMAP             = 109;
        public const uint CHANGE_HEIGHTMAP_RESOLUTION   = 110;
        public const uint ACKNOWLEDGE_TEXTURE_DIFF      = 111;
        public const uint CHANGE_SPLAT_MAP_RESOLUTION   = 112;
        public const uint ADD_COMPONENT                 = 113;
        public const uint REMOVE_COMPONENT              = 114;
        public const uint ACKNOWLEDGE_DETAIL_DIFF       = 115;
        public const uint CHANGE_DETAIL_RESOLUTION      = 116;
        public const uint CHANGE_TERRAIN_PALETTE        = 117;
        public const uint CHANGE_PROPERTY               = 118;
        public const uint CHANGE_ARRAY_SIZE             = 119;
        public const uint DISCONNECT                    = 120;
        public const uint BROADCAST                     = 121;
        public const uint SEND_CHAT_HISTORY             = 122;
        public const uint ADD_TERRAIN_PALETTE           = 123;
        public const uint REMOVE_TERRAIN_PALETTE        = 124;
        public const uint ACKNOWLEDGE_TERRAIN_PALETTE   = 125;
        public const uint SET_CHILD_INDEX               = 126;
        public const uint ACKNOWLEDGE_CHILD_INDEX       = 127;
        public const uint SET_PARENT                    = 128;
        public const uint UPDATE_VR_TRANSFORM           = 129;
        public const uint SET_LOCK_OWNER                = 130;
        public const uint SET_SCENE_ASSET_INFO          = 131;
        public const uint DOWNLOAD_SCENE_ASSET          = 132;
        public const uint LINK                          = 133;
        public const uint SET_SCALE                     = 134;
        public const uint SET_SCENE                     = 135;
        public const uint SET_NAME                      = 136;
        public const uint SET_TAG                       = 137;
        public const uint SET_ICON                      = 138;
        public const uint SET_ENABLED                   = 139;
        public const uint SET_LAYER                     = 140;
        public const uint SET_STATIC_FLAGS              = 141;
        public const uint SET_NAV_MESH_AREA             = 142;
        public const uint SET_PREFAB_INSTANCE_ROOT      = 143;
        public const uint CONFIRM_TERRAIN_CHECKSUM      = 144;
        public const uint PROGRESS                      = 145;
        public const uint SET_CUSTOM_PROPERTIES         = 146;
        public const uint CREATE_CUSTOM_PROPERTY        = 147;
        public const uint ACKNOWLEDGE_CREATE_CUSTOM_PROPERTY = 148;
        public const uint REMOVE_CUSTOM_PROPERTY        = 149;
        public const uint CHANGE_CUSTOM_PROPERTY        = 150;
        public const uint SET_CUSTOM_PROPERTY_LOCK_OWNER = 151;
        /// <summary>
        /// The highest host-to-client id. Values 153 to 199 are unassigned before ALERT_MESSAGE at
        /// 200.
        /// </summary>
        public const uint CHANGE_CUSTOM_PROPERTY_FAILED = 152;

        // Sent from host to clients
        //
        public const uint ALERT_MESSAGE                 = 200;
    }
    
    
    // High level property change packets
    //
    internal class PropertyFlags
    {
        /// <summary>
        /// Each constant is one distinct bit, from 1 (bit 0) up to 32768 (bit 15), so flags combine
        /// with OR into one mask. For example, POSITION | ROTATION | SCALE is 7, and a mask tested
        /// with (mask &amp; NAME) != 0 reports whether the name is included.
        /// </summary>
        public const uint POSITION = 1 << 0;
        public const uint ROTATION = 1 << 1;
        public const uint SCALE = 1 << 2;
        public const uint PREFAB_INSTANCE_ROOT_ID = 1 << 3;
        public const uint NAME = 1 << 4;
        public const uint TAG  = 1 << 5;
        public const uint LAYER = 1 << 6;
        public const uint STATIC_FLAGS = 1 << 7;
        public const uint SCENE_ID = 1 << 8;
        public const uint TRANSFORM_REFERENCE_ID = 1 << 9;
        public const uint ENABLED = 1 << 10;
        public const uint ICON = 1 << 11;
        public const uint NAV_MESH_AREA = 1 << 12;
        public const uint PREFAB = 1 << 13;
        public const uint COMPONENTS = 1 << 14;
        /// <summary>
        /// The highest bit in use. A new flag would take 1 &lt;&lt; 16, and a uint mask has room up
        /// to 1 &lt;&lt; 31.
        /// </summary>
        public const uint HIERARCHY = 1 << 15;
    }
}

using System;

namespace VALSANO.SceneFusion
{

class Property
{
	// Target classes must align with Unity's LightingEditor.Target enum
	public const uint SKY_BOX = 100; // TARGET SCENE
	public const uint AMBIENT_SOURCE = 101; // TARGET SCENE
    public const uint AMBIENT_COLOUR = 102; // TARGET SCENE
    public const uint EQUATOR_COLOUR = 103; // TARGET SCENE
    public const uint GROUND_COLOUR = 104; // TARGET SCENE
    public const uint AMBIENT_INTENSITY = 105; // TARGET SCENE
    public const uint AMBIENT_GI = 106; // TARGET SCENE
	public const uint REFLECTION_SOURCE = 107; // TARGET SCENE
    public const uint REFLECTION_RESOLUTION = 108; // TARGET SCENE
    public const uint REFLECTION_CUBEMAP = 109; // TARGET SCENE
    public const uint REFLECTION_COMPRESSION = 110; // TARGET SCENE
    public const uint REFLECTION_INTENSITY = 111; // TARGET SCENE
    public const uint REFLECTION_BOUNCES = 112; // TARGET SCENE
    public const uint PRECOMPUTED_REALTIME_GI = 113; // TARGET RENDER
    public const uint PRECOMPUTED_REALTIME_GI_RESOLUTION = 114; // TARGET RENDER
    public const uint PRECOMPUTED_REALTIME_GI_CPU_USAGE = 115; // TARGET RENDER
    public const uint BAKED_GI = 116; // TARGET RENDER
    public const uint BAKED_GI_RESOLUTION = 117; // TARGET RENDER
    public const uint BAKED_GI_PADDING = 118; // TARGET RENDER
    public const uint BAKED_GI_COMPRESSED = 119; // TARGET RENDER
    public const uint AMBIENT_OCCLUSION_INDIRECT = 120; // TARGET RENDER
    public const uint AMBIENT_OCCLUSION_MAX_DISTANCE = 121; // TARGET RENDER
    public const uint BAKED_GI_FINAL_GATHER = 122; // TARGET RENDER
    public const uint BAKED_GI_RAY_COUNT = 123; // TARGET RENDER
    public const uint GENERAL_GI_DIRECTIONAL_MODE = 124; // TARGET RENDER
    public const uint GENERAL_GI_INDIRECT_INTENSITY = 125; // TARGET RENDER
    public const uint GENERAL_GI_BOUNCE_BOOST = 126; // TARGET RENDER
    public const uint GENERAL_GI_DEFAULT_PARAMETERS = 127; // TARGET RENDER
    public const uint GENERAL_GI_ATLAS_SIZE = 128; // TARGET RENDER
    public const uint FOG = 129; // TARGET RENDER
    public const uint FOG_COLOUR = 130; // TARGET RENDER
    public const uint FOG_MODE = 131; // TARGET RENDER
    public const uint FOG_START = 132; // TARGET RENDER
    public const uint FOG_END = 133; // TARGET RENDER
    public const uint FOG_DENSITY = 134; // TARGET RENDER
    public const uint HALO_TEXTURE = 135; // TARGET RENDER
    public const uint HALO_STRENGTH = 136; // TARGET RENDER
    public const uint FLARE_FADE_SPEED = 137; // TARGET RENDER
    public const uint FLARE_STRENGTH = 138; // TARGET RENDER
    public const uint SPOT_COOKIE = 139; // TARGET RENDER
    public const uint SUN = 140; // TARGET RENDER
    public const uint AMBIENT_OCCLUSION = 141; // TARGET RENDER
    public const uint AMBIENT_OCCLUSION_DIRECT = 142; // TARGET RENDER
    public const uint LIGHT_PROPES_DIRECT_LIGHT = 143; // TARGET RENDER
	public const uint DENOISING = 144; // TARGET RENDER
	public const uint BAKE_BACKEND = 145;
	public const uint PVR_CULLING = 146;
	public const uint PVR_DIRECT_SAMPLE_COUNT = 147;
	public const uint PVR_SAMPLE_COUNT = 148;
	public const uint PVR_BOUNCES = 149;
	public const uint PVR_FILTERING_MODE = 150;
	public const uint PVR_FILTERING_GAUSS_RADIUS_DIRECT = 151;
	public const uint PVR_FILTERING_GAUSS_RADIUS_INDIRECT = 152;
	public const uint PVR_FILTERING_GAUSS_RADIUS_AO = 153;
	public const uint RESOLUTION = 154;
	public const uint BAKE_RESOLUTION = 155;
	public const uint PADDING = 156;
	public const uint TEXTURE_WIDTH = 157;
	public const uint TEXTURE_COMPRESSION = 158;
	public const uint LIGHTING_MODE = 159;
	public const uint REALTIME_SHADOW_COLOR = 160;
	public const uint DIRECT_FILTER = 161;
	public const uint DIRECT_SIGMA = 162;
	public const uint INDIRECT_FILTER = 163;
	public const uint INDIRECT_SIGMA = 164;

	/// <summary>
	/// Lighting IDs keep to 100-189 so a value can be tested against these bounds; new lighting
	/// properties must fall inside them.
	/// </summary>
	public const uint RESERVED_LIGHTING_START = 100;
	public const uint RESERVED_LIGHTING_END = 189;

	/// <summary>
	/// Marks the end of the lighting editor block; the server-side scene properties start right
	/// after it.
	/// </summary>
	public const uint LAST_LIGHTING_EDITOR = 190;

	// Server specific properties used for storing and serving multiple scenes
	public const uint SCENE_PATH = 191;
	public const uint SCENE_CREATOR = 192;
	public const uint AUTO_BUILD_LIGHTMAPS = 193;
	public const uint UPLOADED = 194;
	public const uint SCENE_CHECKSUM = 195; // MD5 of the lighting resolution and entity tree

	// User specific properties that only one user is allowed to set
	public const uint USERNAME = 200;
	public const uint USER_COLOR = 201;
	public const uint CAMERA_POSITION = 202; // TARGET USER
	public const uint CAMERA_ROTATION = 203; // TARGET USER
	public const uint DRAG_OBJECT_PATH = 204;
	public const uint DRAG_OBJECT_POSITION = 205;
	public const uint BRUSH_ID = 206;
	public const uint BRUSH_SIZE = 207;
	public const uint PROJECTOR_ENABLED = 208;
	public const uint PROJECT_POSITION = 209;
	public const uint PROJECTOR_ORTHOGRAPHIC_SIZE = 210;
	public const uint PROJECTOR_ASPECT_RATIO = 211;
	public const uint SCENE_VIEW_PIVOT = 212;
	public const uint SCENE_VIEW_SIZE = 213;
	public const uint SCENE_VIEW_ORTHOGRAPHIC = 214;
	public const uint SCENE_VIEW_2D_MODE = 215;
	public const uint IN_VR_MODE = 216;
	public const uint DEVICE_TYPE = 217;
	/// <summary>
	/// The values 200-218 hold per-user state, kept apart from the shared scene values below 200.
	/// </summary>
	public const uint USER_SESSION_ID = 218; // Auto-generated every time the user connects to a new session

	//
	// Terrain Editor Properties
	//
	// Target classes must align with TerrainEditor.Target enum
	public const uint TERRAIN_WIDTH = 300; // TARGET TERRAIN
	public const uint TERRAIN_LENGTH = 301; // TARGET TERRAIN
	public const uint TERRAIN_HEIGHT = 302; // TARGET TERRAIN
	public const uint TERRAIN_THICKNESS = 303; // TARGET TERRAIN
	public const uint WIND_SPEED = 304; // TARGET DETAILS
	public const uint GRASS_SIZE = 305; // TARGET DETAILS
	public const uint GRASS_BENDING = 306; // TARGET DETAILS
	public const uint GRASS_TINT = 307; // TARGET DETAILS
	public const uint DETAIL_RESOLUTION_PER_PATCH = 308; // TARGET DETAILS
	public const uint BASE_TEXTURE_RESOLUTION = 309; // TARGET PAINT

	/// <summary>
	/// Terrain IDs keep to 300-389; the values 390-396 come after this range and so fall outside
	/// it.
	/// </summary>
	public const uint RESERVED_TERRAIN_START = 300;
	public const uint RESERVED_TERRAIN_END = 389;

	public const uint ASSET_PATH = 390;
	public const uint UPLOADER = 391;

	public const uint LAST_TERRAIN_EDITOR = 392;

	// Optimize properties have no QoS lower bound but have
	// limited state that is sent periodically if dirty and when opening the terrain
	public const uint HEIGHTMAP_RESOLUTION = 393; // TARGET HEIGHTMAP_OPTIMIZE
	public const uint SPLAT_MAP_RESOLUTION = 394; // TARGET SPLATMAP_OPTIMIZE
	public const uint DETAIL_RESOLUTION = 395; // TARGET DETAIL_OPTIMIZE
	public const uint DECOMPRESSING = 396; // TARGET SPLATMAP_OPTIMIZE

	//
	// Navigation Editor Properties
	//
	// Target classes must align with NavigationEditor.Target enum

	public const uint ACCURATE_PLACEMENT = 400;
	public const uint AGENT_RADIUS = 401;
	public const uint AGENT_HEIGHT = 402;
	public const uint AGENT_SLOPE = 403;
	public const uint LEDGE_DROP_HEIGHT = 404;
	public const uint AGENT_CLIMB = 405;
	public const uint MAX_JUMP_ACROSS_DISTANCE = 406;
	public const uint MIN_REGION_AREA = 407;
	public const uint MANUAL_CELL_SIZE = 408;
	public const uint CELL_SIZE = 409;

	/// <summary>
	/// Navigation IDs keep to 400-489, following the same 90-wide pattern used for lighting and
	/// terrain.
	/// </summary>
	public const uint RESERVED_NAVIGATION_START = 400;
	public const uint RESERVED_NAVIGATION_END = 489;

	public const uint LAST_NAVIGATION_EDITOR = 490;

	//
	// Occlusion Editor Properties
	//
	// Target classes must align with OcclusionEditor.Target

	public const uint SMALLEST_OCCLUDER = 500;
	public const uint SMALLEST_HOLE = 501;
	public const uint BACKFACE_THRESHOLD = 502;

	/// <summary>
	/// Occlusion IDs keep to 500-589.
	/// </summary>
	public const uint RESERVED_OCCLUSION_START = 500;
	public const uint RESERVED_OCCLUSION_END = 589;

	public const uint LAST_OCCLUSION_EDITOR = 590;

	//
	// Server properties
	//

	public const uint PERMISSIONS = 600;
	public const uint TIER_NAME = 601;

	// Nav mesh area cost properties
	public const uint NAV_MESH_AREA_0_COST = 700;
	/// <summary>
	/// Only the first and last area costs are named; the span from 700 to 760 is wide enough for an
	/// ID every two steps across 32 areas.
	/// </summary>
	public const uint NAV_MESH_AREA_31_COST = 760;

	/// <summary>
	/// The reserved span 700-789 covers the whole area cost block, with room left over.
	/// </summary>
	public const uint RESERVED_NAV_MESH_AREA_START = 700;
	public const uint RESERVED_NAV_MESH_AREA_END = 789;
	public const uint LAST_NAV_MESH_AREA_EDITOR = 790;

}

class Encoding
{
	// The number of labels to be encoded in a map before using the RunLengthEncoding Algorithm
	public const int COMPRESSION_THRESHOLD = 5000;
}

class Messages
{
	// Shown when a script needs user feedback on how to resolve a disconnect
	public const string SCRIPT_DISCONNECT = "Before starting or joining another session make sure all your collaborators have the same version of the project.";
}

class AuthCodes
{
	public const uint SUCCESS = 0;
	public const uint FAILURE = 1;
	public const uint DUPLICATE_USER = 2;
	public const uint SHUTTING_DOWN = 3;
	
	public const uint WRONG_VERSION = 4;
	public const uint MISSING_HOST = 5;

	/// <summary>
	/// Any status code not listed here falls through to the generic failure text.
	/// </summary>
	public static string GetAuthMessage(uint status)
	{
		switch (status)
		{
			case AuthCodes.SUCCESS: return "Authentication success.";
			case AuthCodes.FAILURE: return "Authentication failed.";
			case AuthCodes.DUPLICATE_USER: return "Connection refused because this user is already connected to the session.";
			case AuthCodes.SHUTTING_DOWN: return "Connection refused because the editing session is shutting down.";
			case AuthCodes.WRONG_VERSION: return "Connection refused because the user's Unity version does not match the session host's Unity version.";
			case AuthCodes.MISSING_HOST: return "Connection refused because the host has not finished connecting to the sesssion.";
			default: return "Authentication failed.";
		}
	}
}

class Permissions
{
	public const uint TERRAIN = 0x0001u; // Used to enable/disable terrain features
	public const uint CHAT = 0x0002u; // Used to enable/disable chat
	/// <summary>
	/// OBJECT_LIMIT masks bits 8-15, so the limit field is an 8-bit count in units of
	/// OBJECT_COUNT_UNIT. For example, a field value of 3 stands for 300 objects.
	/// </summary>
	public const uint OBJECT_LIMIT = 0xFF00; // Used to set the object limits
	public const uint OBJECT_COUNT_UNIT = 100; // Object count is encoded using groups of 100

	public static string GetDisabledMessage(PermissionLevel level, string feature, string tierName)
	{
		switch(level)
		{
			case PermissionLevel.TIER_RESTRICTED:
				// Only the first character is upper-cased, and only in the tier message; a null or
				// empty feature is left as it is.
				if (feature != null && feature.Length > 0) feature = char.ToUpperInvariant(feature[0]) + feature.Substring(1);
				return feature + " is not available in the Scene Fusion " + tierName + " Tier. To use this feature please uprade your tier.";
			case PermissionLevel.USER_RESTRICTED:
				return "Your Scene Fusion project manager has not given you permission to use " + feature + ".";
			case PermissionLevel.ALLOWED:
				return "You have permission to use " + feature + ".";
			default: return "You do not have permission to use " + feature + ".";
		}
	}
}

class ShutdownReason
{
	public const uint HOST_DISCONNECT = 0;
	public const uint HOST_CODE_CHANGE = 1;
}

class SpawnFlags
{
	public const byte SELECTED = 0x01;
	public const byte DISABLED = 0x02;
	public const byte DESTROYED = 0x04;
	public const byte TRANSFORM_REFERENCE_ID = 0x08; // Set if a reference id is stored for the entity's transform
	public const byte RECT_TRANSFORM = 0x10;
}

class Logging
{
	// Logging channel sent with network messages. Should be more specific when used in a server.
	public const string CHANNEL = "SCENE_FUSION";
}

class MenuGroup
{
	/// <summary>
	/// The gap of 20 between groups leaves room for menu items inside each group.
	/// </summary>
	public const int UNITY_WINDOW = 0;
	public const int EXTERNAL_WINDOW = 20;
	public const int TESTING_TOOLS = 40;
}

class ProgressPriority
{
	public const int WAIT = 0;
	public const int UPLOAD = 1;
	public const int DOWNLOAD = 2;
	public const int ENCODE = 3;
	public const int LOADING = 4;
}

} // VALSANO.SceneFusion

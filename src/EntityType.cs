/*
 * Defines display strings for the three entity kinds, numeric asset ids for the same three kinds,
 * and indexes for the four terrain data streams with a name lookup.
 */
namespace VALSANO.SceneFusion 
{
    // Types of entities and corresponding asset types 
    internal class EntityType  
    {
        public const string OBJECT = "Object Entity";
        public const string SCENE = "Scene Entity";
        public const string TERRAIN = "Terrain Entity";
    }
    
    internal class AssetId
    {
        public const uint OBJECT = 1;
        public const uint SCENE = 2;
        public const uint TERRAIN = 3;
    }

    internal class TerrainType
    { 
        // Terrain asset streams
        public const int HEIGHTMAP = 0;
        public const int TEXTURE = 1;
        public const int TREES = 2;
        public const int DETAIL = 3;
        /// <summary>
        /// One past the last stream index, so a loop from 0 to NUM_TYPES - 1 covers all four
        /// streams.
        /// </summary>
        public const int NUM_TYPES = 4;
        
        public static string GetName(int type)
        {
            switch(type)
            {
                case HEIGHTMAP:
                    return "heightmap";
                case TEXTURE:
                    return "texture";
                case TREES:
                    return "trees";
                case DETAIL:
                    return "detail";
                // Any value outside 0 to 3, NUM_TYPES included, maps to "invalid".
                default:
                    return "invalid";
            }
        }
    }
}

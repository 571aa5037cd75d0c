/*
 * Holds the product's display name as one constant.
 */
namespace VALSANO.SceneFusion 
{
    internal class Product  
    {
        public const string NAME = "Scene Fusion";
    }
}

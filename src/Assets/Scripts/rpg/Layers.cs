/*
 * Resolves Unity layer names to layer indices once, in Init, and keeps them as static properties
 * next to a few bitmasks built from them, so later physics queries and layer checks skip repeated
 * name lookups. All properties hold their default 0 until Init runs, and LayerMask.NameToLayer
 * gives -1 for a name missing from the project's layer settings. The ToMask helpers turn layer
 * indices into bitmasks by setting bit number layer. CalculateLayerCollisionMask reads the physics
 * collision matrix to build the mask of layers a given layer collides with.
 */
using UnityEngine;

namespace rpg
{
    public static class Layers
    {
        /// <summary>
        /// A tag name, not a layer index; Init leaves it alone.
        /// </summary>
        public const string TAG_MAP_TILE = "MapTile";
        public static int environment { get; private set; }
        public static int hero { get; private set; }        
        public static int heroMeleeTrigger { get; private set; }
        public static int gameItem { get; private set; }
        public static int drop { get; private set; }
        public static int hp { get; private set; }
        public static int wall { get; private set; }
        public static int enemy { get; private set; }
        public static int enemyAttackTrigger { get; private set; }        
        public static int triggerLightArea { get; private set; }
        public static int triggerTargets { get; private set; }
        public static int triggerHeroDetection { get; private set; }
        public static int pet { get; private set; }
        public static int petAttackTrigger { get; private set; }
        public static int terrain { get; private set; }
        public static int mapRender { get; private set; }
        public static int fogOfWarRender { get; private set; }
        public static int touchRaycast { get; private set; }
        public static int decorationPhysics { get; private set; }
        public static int _default { get; private set; }
        public static int ui { get; private set; }

        public static int defaultMask { get; private set; }
        public static int terrainMask { get; private set; }
        public static int groundMask { get; private set; }
        public static int decorationPhysicsMask { get; private set; }
        public static int enemyMask { get; private set; }
        
        internal static void Init()
        {
            hero = LayerMask.NameToLayer("Hero");            
            heroMeleeTrigger = LayerMask.NameToLayer("TriggerHeroMelee");
            gameItem = LayerMask.NameToLayer("GameItem");
            drop = LayerMask.NameToLayer("Drop");
            hp = LayerMask.NameToLayer("HP");
            wall = LayerMask.NameToLayer("Wall");
            enemy = LayerMask.NameToLayer("Enemy");
            enemyAttackTrigger = LayerMask.NameToLayer("TriggerEnemyAttack");
            triggerLightArea = LayerMask.NameToLayer("TriggerLightArea");
            triggerTargets = LayerMask.NameToLayer("TriggerTargets");
            triggerHeroDetection = LayerMask.NameToLayer("TriggerHeroDetection");
            pet = LayerMask.NameToLayer("Pet");
            petAttackTrigger = LayerMask.NameToLayer("PetAttackTrigger");
            terrain = LayerMask.NameToLayer("Terrain");
            mapRender = LayerMask.NameToLayer("MapRender");
            fogOfWarRender = LayerMask.NameToLayer("FogOfWarRender");
            touchRaycast = LayerMask.NameToLayer("TouchRaycast");
            decorationPhysics = LayerMask.NameToLayer("DecorationPhysics");
            ui = LayerMask.NameToLayer("UI");
            
            _default = LayerMask.NameToLayer("Default");

            // The masks are built only after the indices they combine are resolved; e.g. Default
            // is layer 0, so if terrain were layer 8, groundMask would be 1 | 256 = 257.
            defaultMask = ToMask(_default);           
            terrainMask = ToMask(terrain);
            groundMask = ToMask(_default, terrain);
            decorationPhysicsMask = ToMask(decorationPhysics);
            enemyMask = ToMask(enemy);            
        }

        /// <summary>
        /// Sets bit number layer. C# masks an int shift count to its low five bits, so layer should
        /// be 0..31; a -1 from an unknown name becomes 1 &lt;&lt; 31.
        /// </summary>
        public static int ToMask(int layer)
        {
            return (1 << layer);
        }

        /// <summary>
        /// ORs one bit per layer, so an empty list gives 0 and a repeated layer adds nothing; e.g.
        /// layers 0 and 8 give 257.
        /// </summary>
        public static int ToMask(params int[] layers)
        {
            int mask = 0;
            foreach(int i in layers)
            {
                mask |= 1 << i;
            }
            return mask;
        }
        
        /// <summary>
        /// Calculate the mask from all layers this layer can collide with
        /// </summary>
        public static int CalculateLayerCollisionMask(int layer)
        {
            // Walks all 32 layers. Physics.GetIgnoreLayerCollision is true where the pair is
            // switched off in the collision matrix, so each layer that is not ignored adds its
            // bit.
            int mask = 0;
            for (int i = 0; i < 32; i++)
            {
                if (!Physics.GetIgnoreLayerCollision(layer, i))        
                {
                    mask |= (1 << i);
                }
            }
            return mask;
        }        
    }
}

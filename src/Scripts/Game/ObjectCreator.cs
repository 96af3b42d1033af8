/*
 * A static factory that loads assets by path through ResourceHelper and returns a fresh instance
 * of each. Most public methods only build a path and hand it to the private Create<T>.
 * CreateEffect_HeroSkill spawns through NetObject.Create instead, and CreatePit also positions its
 * result. A failed load returns null instead of instantiating, so callers must check the result.
 * Methods taking a Transform copy its position and rotation onto the new object without parenting
 * it to that Transform.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using rpg.gameitem;
using rpg.gameobject;
using Hero = rpg.gameitem.Hero;
using rpg.ui;

namespace rpg
{
    public static class ObjectCreator
    {
        /// <summary>
        /// Picks the dungeon variant of the pit prefab when the current location is a dungeon, and
        /// moves the pit to pos only if it was created.
        /// </summary>
        public static GameObject CreatePit(Vector3 pos)
        {
            GameObject pit = Create<GameObject>
            (
                (App.game.currentLocationDungeon == false) ? 
                "Objects/pit" : 
                "Objects/pit_dungeon"
            );

            if (pit)
                pit.transform.position = pos;

            return pit;
        }

        public static GameObject CreateShovel()
        {
            return Create<GameObject>("Weapons/weapon_shovel");
        }

        public static LoosedItem CreateLoosedItem()
        {
            return Create<LoosedItem>("Effects/loosed_item");
        }

        /// <summary>
        /// The item ID is appended as is, so an ID abc loads InHandItems/inhand_abc.
        /// </summary>
        public static InHandItem CreateInHandItem(string itemID)
        {
            return Create<InHandItem>("InHandItems/inhand_" + itemID);
        }

        /// <summary>
        /// Numbers are zero-based: backpackNumber 0 loads backpack_1, and the glasses, mask and
        /// hair methods below add one the same way.
        /// </summary>
        public static GameObject CreateBackpack(int backpackNumber)
        {
            return Create<GameObject>("Customise/Backpacks/backpack_" + (backpackNumber + 1));
        }

        public static GameObject CreateGlasses(int glassesNumber)
        {
            return Create<GameObject>("Customise/Glasses/glasses_" + (glassesNumber + 1));
        }

        public static GameObject CreateMask(int maskNumber)
        {
            return Create<GameObject>("Customise/Face/face_" + (maskNumber + 1));
        }

        public static GameObject CreateHair(int hairNumber)
        {
            return Create<GameObject>("Customise/Hair/hair_" + (hairNumber + 1));
        }

        /// <summary>
        /// The three hero effects below are placed at the Transform's position and rotation at the
        /// moment of the call.
        /// </summary>
        public static AutoEffect CreateEffect_HeroSaveResources(Transform t)
        {
            return Create<AutoEffect>("Effects/HeroResSaveEffect", t);
        }

        public static ExperienceEffect CreateEffect_HeroNewLevel(Transform t)
        {
            return Create<ExperienceEffect>("Effects/HeroNewLevelEffect", t);
        }
        
        public static AutoEffect CreateEffect_HeroResurrected(Transform t)
        {
            return Create<AutoEffect>("Effects/HeroResurrectEffect", t);
        }

        /// <summary>
        /// Unlike the other effects, this goes through NetObject.Create with the Transform's
        /// position and rotation; the path uses the enum member's name.
        /// </summary>
        public static AutoEffect CreateEffect_HeroSkill(Hero.SkillType skillType, Transform t)
        {
            return NetObject.Create<AutoEffect>("Effects/HeroSkill_" + skillType.ToString(), t.position, t.rotation);
        }

        /// <summary>
        /// Loads the skill's Cast variant and passes silent as true to ResourceHelper.Load; it
        /// still returns null when nothing loads.
        /// </summary>
        public static AutoEffect CreateEffect_HeroSkillCast(Hero.SkillType skillType, Transform t)
        {
            return Create<AutoEffect>("Effects/HeroSkill_" + skillType.ToString() + "Cast", t, true);
        }

        public static GameObject CreateEffect_Freeze(Transform t)
        {
            return Create<GameObject>("Effects/FreezeEffect", t);   
        }

        /// <summary>
        /// coopIndex 0 loads HeroCoopIndicatorP1, 1 loads P2, and so on.
        /// </summary>
        public static Transform CreateHeroCoopIndicator(int coopIndex)
        {
            return Create<Transform>("Effects/HeroCoopIndicatorP" + (coopIndex + 1));
        }

        public static AchievementUnlocked CreateAchievementUnlocked()
        {
            return Create<AchievementUnlocked>("UI/AchievementUnlocked");
        }

        /// <summary>
        /// Returns the Gameplay component of a new Core/Game instance; repeated calls create
        /// further instances rather than reusing one.
        /// </summary>
        public static Gameplay CreateGameplay()
        {
            return Create<Gameplay>("Core/Game");
        }

        public static MainMenu CreateMainMenu()
        {
            return Create<MainMenu>("UI/MainMenu");
        }

        public static HUD CreateHUD()
        {
            return Create<HUD>("UI/HUD");
        }

        public static Map CreateMap()
        {
            return Create<Map>("UI/Map");
        }

        public static Transform CreateMapLevelBlock()
        {
            return Create<Transform>("UI/MapLevelBlock");
        }

        /// <summary>
        /// Xbox screens are loaded like any other UI prefab; this method does not check the
        /// platform.
        /// </summary>
        public static XboxChooseUserScreen CreateXboxChooseUserScreen()
        {
            return Create<XboxChooseUserScreen>("UI/XboxChooseUserScreen");
        }

        public static XboxSignInScreen CreateXboxSignInScreen()
        {
            return Create<XboxSignInScreen>("UI/XboxSignInScreen");
        }

        public static ControlInfoPanel CreateControlInfoPanel()
        {
            return Create<ControlInfoPanel>("UI/ControlInfoPanel");
        }

        public static ControllerDisconnectedWindow CreateControllerDisconnectedWindow()
        {
            return Create<ControllerDisconnectedWindow>("UI/GamepadLost");
        }

        /// <summary>
        /// Uses the Xbox layout by default; the overload takes any name under UI/.
        /// </summary>
        public static GamepadMap CreateGamepadMap()
        {
            return CreateGamepadMap("GamepadMap_XBox");
        }

        public static GamepadMap CreateGamepadMap(string gamepadMapName)
        {
            return Create<GamepadMap>("UI/" + gamepadMapName);
        }

        public static OptionsWindow CreateOptions()
        {
            return Create<OptionsWindow>("UI/Options");
        }

        public static AchievementsWindow CreateAchievements()
        {
            return Create<AchievementsWindow>("UI/Achievements");
        }

        public static ChangelogWindow CreateChangelog()
        {
            return Create<ChangelogWindow>("UI/Changelog");
        }

        public static BuyFullVersionWindow CreateBuyFullGame()
        {
            return Create<BuyFullVersionWindow>("UI/BuyFullGameWindow");
        }

        public static BuyStrangeWoodWindow CreateBuyStrangeWood()
        {
            return Create<BuyStrangeWoodWindow>("UI/BuyStrangeWoodWindow");
        }

        public static Canvas CreateWorldCanvas()
        {
            return Create<Canvas>("UI/WorldCanvas");
        }

        /// <summary>
        /// type is appended with no separator, so Dungeon would load UI/LoadingDungeon.
        /// </summary>
        public static Loading CreateLoading(string type)
        {
            return Create<Loading>("UI/Loading" + type);
        }

        /// <summary>
        /// Lowercases type before building the path, so Forest and forest both load loading_forest;
        /// the sprite asset goes through Object.Instantiate like the prefabs.
        /// </summary>
        public static Sprite CreateLocationImage(string type)
        {
            return Create<Sprite>("UI/Textures/Loadings/loading_" + type.ToLower());
        }

        public static GameTouchProvider CreateGameTouchProvider()
        {
            return Create<GameTouchProvider>("UI/GameTouchProvider");
        }

        public static UserReportWindow CreateUserReportWindow()
        {
            return Create<UserReportWindow>("UI/ReportWindow");
        }

        /// <summary>
        /// The slot prefabs below are created without a parent, like everything here, so they start
        /// at the scene root.
        /// </summary>
        public static UISlot CreateSlot()
        {
            return Create<UISlot>("UI/Slot");
        }
               
        public static UISkillSlot CreateSkillSlot()
        {
            return Create<UISkillSlot>("UI/SkillSlot");
        }

        public static ControlSlot CreateControlSlot()
        {
            return Create<ControlSlot>("UI/ControlSlot");
        }


        public static UIItemPrice CreateItemPrice()
        {
            return Create<UIItemPrice>("UI/ItemPrice");
        }

        public static UIItem CreateSlotItem()
        {
            return Create<UIItem>("UI/SlotItem");
        }
               
        public static ShopSlot CreateShopSlot()
        {
            return Create<ShopSlot>("UI/ShopSlot");
        }
        
        public static Image CreateHUDSpriteResource()
        {
            return Create<Image>("UI/HUDSpriteResource");
        }

        public static SaleBanner CreateSaleBanner()
        {
            return Create<SaleBanner>("UI/SaleBanner");
        }

        /// <summary>
        /// The secret and secret-found icons come back as bare GameObjects, so any component lookup
        /// is left to the caller.
        /// </summary>
        public static GameObject CreateSecretIcon()
        {
            return Create<GameObject>("UI/Icons/secret");
        }

        public static GameObject CreateSecretFoundIcon()
        {
            return Create<GameObject>("UI/Icons/secret_found");
        }
               
        public static ActionSign CreateActionSign()
        {
            return Create<ActionSign>("UI/Location/ActionSign");
        }

        /// <summary>
        /// The action, talk and heal signs share the ActionSign component and differ only in
        /// prefab.
        /// </summary>
        public static ActionSign CreateTalkSign()
        {
            return Create<ActionSign>("UI/Location/TalkSign");
        }

        public static ActionSign CreateHealSign()
        {
            return Create<ActionSign>("UI/Location/HealSign");
        }


        public static RectTransform CreateNewQuestSign()
        {
            return Create<RectTransform>("UI/Location/NewQuestSign");
        }

        public static ProgressBar CreateHealthBar()
        {
            return Create<ProgressBar>("UI/Location/HealthBar");
        }
               
        public static RectTransform CreateHeroSocialMenu()
        {
            return Create<RectTransform>("UI/Location/HeroSocialWindow");
        }
               
        public static HeroSocialSign CreateHeroSocialSign()
        {
            return Create<HeroSocialSign>("UI/Location/HeroSocialSign");
        }

        public static HeroRender CreateHeroRender()
        {
            return Create<HeroRender>("Core/HeroRender");
        }

        public static HeroCustomisationRender CreateHeroCustomisationRender()
        {
            return Create<HeroCustomisationRender>("Core/HeroCustomisationRender");
        }

        public static DebugTooltip CreateDebugTooltip()
        {
            return Create<DebugTooltip>("UI/DebugTooltip");
        }

        /// <summary>
        /// Loads the asset with ResourceHelper and returns null when nothing loads. With a
        /// Transform, the copy is placed at its world position and rotation and has no parent;
        /// without one, it keeps the prefab's own transform values. When T is a component,
        /// Instantiate clones the whole GameObject and returns the matching component on the copy.
        /// </summary>
        static T Create<T>(string path, Transform t = null, bool silent = false) where T : Object
        {
            T prefab = ResourceHelper.Load<T>(path, silent);
            if (prefab == null)
                return null;

            return (t) ? Object.Instantiate(prefab, t.position, t.rotation) : Object.Instantiate(prefab);            
        }
    }
}

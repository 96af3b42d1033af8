/*
 * Byte-sized event type codes, grouped by prefix. Each member after Invalid takes an implicit
 * value one higher than the member before it, so adding, removing or reordering a member renumbers
 * every later one. The values run from 0 to 128, which fits a byte.
 */
namespace rpg.game {
    public enum QHEventType : byte {

        Invalid = 0, // reserved

        // A2A - action to action
        A2A_Hit,
        /// <summary>
        /// A2A_Hit, above, is 1, so the A2A group spans 1 to 10.
        /// </summary>
        A2A_Dig,
        A2A_HeroSkillUsed,
        A2A_Die,
        A2A_Freeze,
        A2A_Heal,
        A2A_Social,
        A2A_ItemUpgraded,
        A2A_ItemLoosed,
        A2A_CustomEvent,

        // A2M - action to model
        A2M_PickItem,
        /// <summary>
        /// A2M_PickItem is 11 and this group ends at 18; A2O then takes 19 and 20.
        /// </summary>
        A2M_Interact,
        A2M_StopInteraction,
        A2M_NextDialog,
        A2M_TakeToHand,
        A2M_TakeToHandFromBackpack,
        A2M_DropFromHand,
        A2M_PlaceFromHand,

        // A2O - action to other
        A2O_ItemEquipped,
        A2O_ItemDropped,

        // M2A - model to action
        M2A_GameItemAdded,
        /// <summary>
        /// M2A starts at 21 with M2A_GameItemAdded and ends at 64 with M2A_CustomEvent.
        /// </summary>
        M2A_GameItemDeleted,

        M2A_Transform,
        M2A_OnInteraction,
        M2A_InteractionFailed,
        M2A_InteractionProgress,
        M2A_AvailableForInteraction,
        M2A_Interacted,
        M2A_InteractionStopped,

        M2A_Activate,
        M2A_Exploded,

        M2A_Resurrected,

        M2A_SMStateSet,

        M2A_TaskSetPointer,
        M2A_TaskGot,
        M2A_TaskComplete,
        M2A_CloseTasks,

        M2A_DecorationEvent,

        M2A_OnTriggerEnter,
        M2A_OnTriggerExit,

        M2A_OnSecretFound,

        M2A_CompleteAchievement,

        M2A_OpenLocation,
        M2A_OnLocationEnter,
        M2A_OnLocationExit,
        M2A_LocationCompleted,

        M2A_AddQuestItem,
        M2A_GiveQuestItem,
        M2A_TakeQuestItem,

        M2A_AddExperience,

        M2A_DialogStart,
        M2A_DialogSetSpeech,
        M2A_DialogNext,
        M2A_DialogEnd,
        M2A_DialogAvailable,
        M2A_DialogNeedTalk,
        M2A_DialogSetGiveItem,

        M2A_TakenToHand,
        M2A_DroppedFromHand,
        M2A_ItemPicked,

        M2A_EnemySetImmune,

        M2A_PlayMusic,
        M2A_PlayCutscene,

        M2A_CustomEvent,


        // M2M - model to model
        M2M_InteractQuest,
        /// <summary>
        /// M2M spans 65 to 77, M2P 78 to 83, and M2O 84 and 85.
        /// </summary>
        M2M_Explode,
        M2M_SMSetState,
        M2M_SetQuestVariable,
        M2M_QuestAddExperience,
        M2M_QuestEvent,
        M2M_Drop,
        M2M_Spawn,
        M2M_Spawned,
        M2M_StartDialog,
        M2M_DialogGiveItem,
        M2M_DialogTakeItem,
        M2M_LoadScene,

        // M2P - model to player
        M2P_PickItemFailed,
        M2P_ItemPicked,

        M2P_PutToBackpack,
        M2P_TakeFromBackpack,
        M2P_InHand,
        M2P_Freed,

        // M2O - model to other
        M2O_EnemyPlaySound,
        M2O_CustomEvent,

        /// <summary>
        /// LocalServerEvent is 86 and _Last_ is 87. Every S2S member below still gets a larger
        /// value, so a check of value &lt; _Last_ leaves the whole S2S group out.
        /// </summary>
        LocalServerEvent,
        _Last_,

        // S2S -server to server
        S2S_Healed,
        /// <summary>
        /// S2S_Healed, above, is 88; this group runs through 128.
        /// </summary>
        S2S_DropFromBackpack,
        S2S_DropEquipped,
        S2S_UseHeroPoint,
        S2S_EquipItem,
        S2S_EquipFromBackpack,
        S2S_UnequipItem,
        S2S_UseItem,
        S2S_ItemBought,
        S2S_SellItem,
        S2S_UpgradeItem,
        S2S_UpgradeHeroSkill,
        S2S_SetQuickPanelItem,
        S2S_SetQuickPanelSkill,
        S2S_GameItemAdded,
        S2S_ItemDropped,
        S2S_Dead,
        S2S_DeathShown,
        S2S_Damaged,
        S2S_SetTarget,
        S2S_BackpackFull,
        S2S_ItemPicked,

        S2S_ItemEquipped,
        S2S_HeroSkillUsed,

        S2S_ItemUsed,
        S2S_BuyItem,
        S2S_ItemSold,
        S2S_SwapBackpackSlots,
        S2S_BackpackSlotsSwapped,
        S2S_SortBackpackSlots,
        S2S_BackpackSlotsSorted,
        S2S_OnPutToBackpack,
        S2S_TakenFromBackpack,
        S2S_QuickPanelItemSet,
        S2S_QuickPanelSkillSet,
    
        S2S_HeroSkillUpgraded,
        S2S_HeroPointUsed,
        S2S_ExperienceAdded,

        S2S_Frozen,

        S2S_ExitLocation,
        /// <summary>
        /// S2S_CustomEvent is 128, a different value from the CustomEvent members in A2A (10), M2A
        /// (64) and M2O (85).
        /// </summary>
        S2S_CustomEvent,
    }
}

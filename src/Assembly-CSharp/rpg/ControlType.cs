/*
 * Control ids laid out in numbered bands: movement 1-4, actions 10-11, skills 21-23, quick panel
 * 31-34, dialog answers 51-53, panels 100-109, buttons 200-201, standard UI from 1000, and
 * Modifier at 10000.
 */
using System;

namespace rpg {

    /// <summary>
    /// Each enum value also represents unique id
    /// </summary>
    public enum ControlType {
        None = 0,

        // Movement
        MoveLeft = 1,
        MoveRight = 2,
        MoveUp = 3,
        MoveDown = 4,
        
        // Actions
        Action = 10,
        Block = 11,

        // Skills
        Skill1 = 21,
        Skill2 = 22,
        Skill3 = 23,

        // Quick panel
        QuickPanel1 = 31,
        QuickPanel2 = 32,
        QuickPanel3 = 33,
        QuickPanel4 = 34,

        // Dialog answers
        DialogAnswer1 = 51,
        DialogAnswer2 = 52,
        DialogAnswer3 = 53,

        // Panels
        Pause = 100,
        Inventory = 101,
        Character = 102,
        Map = 103,
        Dig = 104,
        Info = 105,
        Journal = 106,
        SocialMenu = 107,
        SocialMenu2 = 108,
        Quests = 109,

        // Buttons
        MoveToChestBackpack = 200,
        SellAll = 201,

        // Standard UI 
        Submit = 1000,
        Cancel = 1001,
        ScrollUp = 1002,
        ScrollDown = 1003,
        ScrollLeft = 1004,
        ScrollRight = 1005,

        TabLeft = 1006,
        TabRight = 1007,

        Up = 1008,
        Down = 1009,
        Left = 1010,
        Right = 1011,

        UIAction1 = 1012,
        /// <summary>
        /// UIAction2 is 1019, above Vertical through Scroll at 1013-1018, so the UI band is not in
        /// declaration order. A new member needs an unused number, such as 1020.
        /// </summary>
        UIAction2 = 1019,
        
        Vertical = 1013,
        Horizontal = 1014,
        UINavigation = 1015,

        VerticalScroll = 1016,
        HorizontalScroll = 1017,
        Scroll = 1018,

        Modifier = 10000,
    }
}

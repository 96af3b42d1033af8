/*
 * A full input set: two-axis move, view and UI navigation, one-axis UI axes, and single actions
 * for gameplay, panels and UI. It reports which device kinds are present, its mode and a system
 * id, takes extra joysticks, and starts or stops vibration by id.
 */
using UnityEngine;

namespace rpg {
    public interface IInputActions {
        ITwoAxisInputAction move { get; }
        ITwoAxisInputAction view { get; }
        ITwoAxisInputAction uiNavigation { get; }
       
        IInputAction action { get; }
        IInputAction block { get; }
        IInputAction skill1 { get; }
        IInputAction skill2 { get; }
        IInputAction skill3 { get; }
        IInputAction quickPanel1 { get; }
        IInputAction quickPanel2 { get; }
        IInputAction quickPanel3 { get; }
        IInputAction quickPanel4 { get; }
        IInputAction dialogAnswer1 { get; }
        IInputAction dialogAnswer2 { get; }
        IInputAction dialogAnswer3 { get; }
        IInputAction pause { get; }
        IInputAction inventory { get; }
        IInputAction character { get; }
        IInputAction journal { get; }
        IInputAction quests { get; }
        IInputAction map { get; }
        IInputAction dig { get; }
        IInputAction info { get; }
        IInputAction socialMenu { get; }
        IInputAction socialMenu2 { get; }
        IInputAction moveToChestBackpack { get; }
        IInputAction sellAll { get; }

        IInputAction submit { get; }
        IInputAction cancel { get; }
        IInputAction uiAction1 { get; }
        IInputAction uiAction2 { get; }

        /// <summary>
        /// These expose float values and directional sub-actions through IOneAxisInputAction.
        /// </summary>
        IOneAxisInputAction vertical { get; }
        IOneAxisInputAction horizontal { get; }
        IOneAxisInputAction verticalScroll { get; }
        IOneAxisInputAction horizontalScroll { get; }

        IInputAction tabLeft { get; }
        IInputAction tabRight { get; }

        /// <summary>
        /// Unlike the actions above, modifier offers only the inUse and isOn flags, with no press
        /// states.
        /// </summary>
        IInputActionModifier modifier { get; }

        bool hasKeyboard { get; }
        bool hasMouse { get; }
        bool hasJoystick { get; }

        InputActionsMode mode { get; }

        int systemID { get; }

        void AddJoystic(IController controller);
        bool HasController(IController controller);
        IController GetFirstJoystic();
        
        /// <summary>
        /// Returns the IInputAction for one ControlType, such as Skill1 (21).
        /// </summary>
        IInputAction GetInputAction(ControlType controlType);
        /// <summary>
        /// Returns a string name for one ControlType's binding on one InputType.
        /// </summary>
        string GetBindingName(ControlType controlType, InputType inputType);

        void PlayVibration(string vibrationID);
        void StopVibration();
    }
}

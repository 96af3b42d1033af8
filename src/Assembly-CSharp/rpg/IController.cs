/*
 * One input device: its input type, name, numeric id, device Guid, and string device and
 * controller ids.
 */
using System;

namespace rpg {
    public interface IController {
        InputType inputType { get; }
        string name { get; }

        int id { get; }
        Guid deviceGuid { get; }
        string deviceID { get; }

        string controllerID { get; }
    }
}

/*
 * Holds an inspector-filled list of ID, name and icon entries; GetIcon returns the icon of the
 * first entry whose ID matches, or null.
 */
using UnityEngine;

namespace rpg
{
public class ControllerParams : ScriptableObject
{
    [System.Serializable]
    public class ControlParam
    {
        public string _Name = "";
        public int _ID;
        public Sprite _Icon;
    }

    [SerializeField]
    private ControlParam[] _Params;

    public Sprite GetIcon(int id)
    {
        foreach (ControlParam c in _Params)
        {
            if(c._ID == id)
            {
                return c._Icon;
            }
        }
        return null;
    }
}
}

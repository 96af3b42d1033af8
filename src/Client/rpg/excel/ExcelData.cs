/*
 * Declares an empty DataContract type with no serialized members.
 */
using System.Runtime.Serialization;

namespace rpg.excel
{
    [DataContract]
    public class ExcelData
    {
    }
}

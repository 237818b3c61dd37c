/*
 * Value-kind tags numbered 0 to 15 in declaration order. UNKNOWN is 15, so default(ValueTypes) is
 * BOOL, not UNKNOWN.
 */
using JALTETOR.Model.Models.Parameter;
namespace JALTETOR.Model.Models.Parameter
{
    public enum ValueTypes
    {
        BOOL = 0,
        INT = 1,
        LONG = 2,
        UINT = 3,
        INT16 = 4,
        FLOAT = 5,
        DOUBLE = 6,
        STRING = 7,
        HEXSTRING = 8,
        BASE64 = 9,
        ENUM = 10,
        IP = 11,
        RECTANGLE = 12,
        QUAD = 13,
        POINT = 14,
        UNKNOWN = 15,
    }
}

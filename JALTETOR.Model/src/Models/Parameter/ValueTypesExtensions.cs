/*
 * Classifies parameter value types as numeric and maps each numeric one to its CLR type. Both
 * switches list the same six cases, so a new numeric type must be added to both.
 */
using System;

namespace JALTETOR.Model.Models.Parameter
{
    public static class ValueTypesExtensions
    {
        public static bool IsNumeric(this ValueTypes valueType)
        {
            switch (valueType)
            {
                case ValueTypes.INT:
                    return true;

                case ValueTypes.FLOAT:
                    return true;

                case ValueTypes.INT16:
                    return true;

                case ValueTypes.DOUBLE:
                    return true;

                case ValueTypes.LONG:
                    return true;

                case ValueTypes.UINT:
                    return true;
            }

            // Any other value, including one outside the enum, is not numeric.
            return false;
        }

        public static Type ToRealNumericType(this ValueTypes valueType)
        {
            switch (valueType)
            {
                case ValueTypes.INT:
                    return typeof(int);

                case ValueTypes.FLOAT:
                    return typeof(float);

                case ValueTypes.INT16:
                    return typeof(short);

                case ValueTypes.DOUBLE:
                    return typeof(double);

                case ValueTypes.LONG:
                    return typeof(long);

                case ValueTypes.UINT:
                    return typeof(uint);

                // Callers should check IsNumeric first, since every type it rejects throws here.
                default:
                    throw new ArgumentOutOfRangeException($"ValueType = {valueType} is not a numeric type");
            }
        }
    }
}

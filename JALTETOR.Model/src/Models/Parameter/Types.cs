/*
 * Members are declared out of numeric order, and the values 1, 6 and 8 have no name.
 */
namespace JALTETOR.Model.Models.Parameter
{
    public enum Types
    {
        Checkbox = 0,
        Slider = 2,
        Combobox = 5,
        Textbox = 7,
        Label = 3,
        Button = 9,
        Stepper = 4,
        CHANGE_NOTIFICATION = 10
    }
}

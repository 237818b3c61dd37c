namespace JALTETOR.Controls.Styles.StyleNS
{
    /// <summary>
    /// Names of the button styles a QuavomexButton can take through its StyleKey.
    /// </summary>
    public static class StyleKey
    {
        public const string SolidPrimaryButton = nameof(SolidPrimaryButton);
    }
}

namespace Belverel.Console.Library.Designer
{
    /// <summary>
    /// The editor a designer field is shown with.
    /// </summary>
    public enum DesignerControlType
    {
        Attachment,
        Bool,
        Boolean,
        CheckBox,
        CheckBoxList,
        CheckBoxList_n,
        Checkbox,
        Code,
        ComboBox,
        Command,
        CompositeControl,
        ConfigurationFile,
        ConnectionProperties,
        DataSource,
        DayOfWeek,
        Days,
        DaysList,
        DbConnectionStringBuilder,
        Document,
        DropDown,
        DropDownList,
        Dropdown,
        File,
        FileRead,
        FileUpload,
        Filename,
        FilenameOpen,
        FilenameSave,
        Files,
        Hidden,
        Hr,
        Iframe,
        LiquidEditor,
        List,
        ListBoxSingle,
        ListSelect,
        MonthOfYear,
        Months,
        MonthsList,
        MultiLine,
        MultiLineText,
        Multiline,
        MultilineText,
        Password,
        PasswordEntry,
        PasswordMasked,
        PasswordTextBox,
        Select,
        SelectList,
        SingleSelectDropDown,
        SqlDataTypeAdapter,
        String,
        T_DesignerDayButton,
        T_DropDown,
        T_Password,
        T_Text,
        T_TextArea,
        T_Time,
        Text,
        TextArea,
        TextBox,
        TextBoxCode,
        TextBoxMultiLine,
        TextBoxPassword,
        TextMultiLine,
        Textarea,
        Textbox,
        Textbox_Password,
        TimeSpanTokenProperty,
        TokenEditor,
        Xml,
        XmlDataTypeAdapter,
        YesNo,
        textarea,
        textbox
    }

    /// <summary>
    /// How wide a designer field is laid out.
    /// </summary>
    public enum DesignerLayoutSpanEnum
    {
        Eight,
        Em12,
        Em2,
        Five,
        FiveOfTwelve,
        Full,
        OneThird,
        OneThirteenth,
        QuarterThirteenths,
        SixHalf,
        Span1,
        Span12,
        Span2,
        Span3,
        Span4,
        Span5,
        Span6,
        Span7,
        Span8,
        Span9,
        Third,
        Two,
        TwoThirds
    }

    /// <summary>
    /// How the fields of a designer group are arranged.
    /// </summary>
    public enum DesignerLayoutStyle
    {
        Block,
        Horizontal
    }

    /// <summary>
    /// How a dynamic layout group is drawn.
    /// </summary>
    public enum DynamicLayoutGroupStyle
    {
        Block,
        Table
    }
}

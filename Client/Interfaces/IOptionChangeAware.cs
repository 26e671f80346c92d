namespace Client.Interfaces
{
    /// <summary>
    /// A settings view that reacts to options changed elsewhere in the same editor.
    /// </summary>
    public interface IOptionChangeAware
    {
        void OptionChanged(string optionName, object option);
    }
}

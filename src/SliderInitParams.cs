/// <summary>
/// Values VbookTextSettings passes to a slider row: range, current value, default and description.
/// </summary>
public class SliderInitParams
{
    public ISettingsValues Settings;
    public int Index;
    public string Name;
    public float Min;
    public float Max;
    public float Current;
    public float DefaultValue;
    public string Description;
}

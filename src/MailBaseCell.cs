/// <summary>
/// Scroller cell data holding one mail entry and its selection flag.
/// </summary>
public class MailBaseCell : ScrollerDataBase {

    public MailData MailData;

    public bool Selected;
}

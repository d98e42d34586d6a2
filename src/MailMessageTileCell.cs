/// <summary>
/// Mail cell type for plain messages.
/// </summary>
public class MailMessageTileCell : MailBaseCell {
    
}

/// <summary>
/// Mail cell type for messages carrying rewards.
/// </summary>
public class MailRewardTileCell : MailBaseCell {
    
}

/// <summary>
/// Error codes the server may send that have no text in ICMultiplayer.ErrorCodes; their names are
/// shown instead (ICMultiplayer.TranslateErrorCode). Codes below zero are errors.
/// </summary>
public enum WhiplashErrorCode
{
	Success = 0
}

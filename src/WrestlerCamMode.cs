/// <summary>
/// Which front-end wrestler camera is on (FrontEndWrestlerController.SwitchWrestlerCam). The value
/// is the index into its WrestlerCams array; None lies past the three cameras, so it turns them
/// all off.
/// </summary>
public enum WrestlerCamMode
{
	Default,
	FaceSide,
	Recruit,
	None
}

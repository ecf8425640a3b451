/// <summary>
/// The easing curves MeEasing knows. PulseSmall and BounceSmall are for punches and pop-ins.
/// </summary>
public enum MeEasingType
{
	Quadratic,
	Cubic,
	Quartic,
	Quintic,
	PulseSmall,
	BounceSmall,
}

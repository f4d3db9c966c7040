// Stand-in for the LeanTween plug-in's easing enum (LeanTweenType): the easing curves the game uses.
public enum LeanTweenType
{
	notUsed,
	linear,
	easeInQuad,
	easeOutQuad,
	easeInOutQuad,
	easeOutCubic,
	easeOutQuint,
	easeInOutQuint,
	easeOutSine,
	easeInOutSine,
	easeInExpo,
	easeOutExpo,
	easeOutCirc
}

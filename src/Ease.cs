/// <summary>
/// Names the two easing choices, Linear and BackOut, for code that picks a curve.
/// </summary>
public enum Ease
{
	Linear,
	BackOut
}

/*
 * Pins its object to a screen edge, corner or centre on Awake and every frame, by turning a
 * viewport point into a world point through the main camera. Axes with alignment off keep their
 * current value, and z is always set to 0.
 */
using UnityEngine;

public class GameObjectScreenAnchor : MonoBehaviour
{
	public enum ScreenHorizontalSide
	{
		SVS_LEFT	= 0x0,
		SVS_CENTER	= 0x1,
		SVS_RIGHT	= 0x2
	}

	public enum ScreenVerticalSide
	{
		SVS_TOP		= 0x0,
		SVS_CENTER	= 0x1,
		SVS_BOTTOM	= 0x2
	}

	public bool m_AlignHorizontaly = true;
	public bool m_AlignVerticaly = true;
	public ScreenHorizontalSide m_ScreenHorizontalSide = ScreenHorizontalSide.SVS_CENTER;
	public ScreenVerticalSide m_ScreenVerticalSide = ScreenVerticalSide.SVS_CENTER;


	void Awake()
	{
		UpdatePosition();
	}

	void Update()
	{
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		// Zero is kept for LEFT and BOTTOM, which have no case. Example: RIGHT and TOP give
		// viewport (1, 1), the top-right corner.
		float viewportPosX = 0.0f;
		float viewportPosY = 0.0f;

		switch(m_ScreenHorizontalSide)
		{
			case ScreenHorizontalSide.SVS_CENTER:
				viewportPosX = 0.5f;
				break;
			case ScreenHorizontalSide.SVS_RIGHT:
				viewportPosX = 1.0f;
				break;
		}

		switch(m_ScreenVerticalSide)
		{
			case ScreenVerticalSide.SVS_TOP:
				viewportPosY = 1.0f;
				break;
			case ScreenVerticalSide.SVS_CENTER:
				viewportPosY = 0.5f;
				break;
		}

		Vector3 pos = Camera.main.ViewportToWorldPoint(new Vector3(viewportPosX, viewportPosY, 0.0f));
		Vector3 pos2 = gameObject.transform.position;
		gameObject.transform.position = new Vector3(
				m_AlignHorizontaly == true ? pos.x : pos2.x,
				m_AlignVerticaly == true ? pos.y : pos2.y,
				0.0f);
	}

}

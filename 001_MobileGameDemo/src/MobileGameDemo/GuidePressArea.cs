/*
 * Passes a guide material the rectangles of up to two press areas as fractions of a given width
 * and height. They go in vectors named _EmptyFiled1 and _EmptyFiled2, and a vector is zeroed when
 * its area is missing. The shader is assigned last.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class GuidePressArea : MonoBehaviour {
		public UITexture BackTexture;

		public GameObject PressArea1;

		public GameObject PressArea2;

		/// <summary>
		/// Takes height before width. Both must be nonzero, since every fraction divides by them.
		/// </summary>
		public void Reset(float height , float wight)
		{
			if(null != PressArea1)
			{
				UIWidget PressAreaWidget = PressArea1.GetComponent<UIWidget> ();
				// Worked: a widget at x 0, 200 wide, on a width of 1000 gives an offset of 600 and
				// center 0.6, so the x range is 0.4 to 0.6. At y 0, 100 high, on a height of 500,
				// the offset is -200, and 1 - 0.4 gives a y range of 0.4 to 0.6.
				float Area1OffsetX = PressArea1.transform.localPosition.x + wight / 2 + PressAreaWidget.width /2f;
				float Area1OffsetY = PressArea1.transform.localPosition.y - height / 2 + PressAreaWidget.height /2f;
				float Area1CenterX =  Area1OffsetX / wight;
				float Area1CenterY =  Area1OffsetY / height;
				float Area1Width = PressAreaWidget.width / wight;
				float Area1Hight = PressAreaWidget.height/ height;

				// The vector holds left, right, bottom, top in that order.
				BackTexture.material.SetVector ("_EmptyFiled1",
					new Vector4 (Area1CenterX - Area1Width, Area1CenterX, 1 + Area1CenterY - Area1Hight, 1+ Area1CenterY));
			}
			else
			{
				BackTexture.material.SetVector ("_EmptyFiled1",
					new Vector4 (0, 0, 0, 0));
			}

			if(null != PressArea2)
			{
				UIWidget PressAreaWidget = PressArea2.GetComponent<UIWidget> ();
				float Area2OffsetX = PressArea2.transform.localPosition.x + wight / 2 + PressAreaWidget.width /2f;
				float Area2OffsetY = PressArea2.transform.localPosition.y - height / 2 + PressAreaWidget.height /2f;
				float Area2CenterX =  Area2OffsetX / wight;
				float Area2CenterY =  Area2OffsetY / height;
				float Area2Width = PressAreaWidget.width / wight;
				float Area2Hight = PressAreaWidget.height/ height;

				BackTexture.material.SetVector ("_EmptyFiled2",
					new Vector4 (Area2CenterX - Area2Width, Area2CenterX, 1 + Area2CenterY - Area2Hight, 1+ Area2CenterY));
			}
			else
			{
				BackTexture.material.SetVector ("_EmptyFiled2",
					new Vector4 (0, 0, 0, 0));
			}

			BackTexture.enabled = false;
			BackTexture.enabled = true;

			BackTexture.material.shader = Shader.Find ("Unlit/Transparent Colored Guide");
		}

		public void Test()
		{
			BackTexture.material.shader = Shader.Find ("Unlit/Transparent Colored Guide");
		}
	}
}

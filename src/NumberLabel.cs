using UnityEngine;

/// <summary>
/// Shows a number on the tk2dTextMesh beside it through format, a string.Format pattern.
/// </summary>
public class NumberLabel : MonoBehaviour
{
	public string format = "{0}";

	float number;

	tk2dTextMesh _label;
	public tk2dTextMesh label
	{
		get
		{
			if (_label == null) _label = GetComponent<tk2dTextMesh>();
			return _label;
		}
	}

	/// <summary>
	/// Takes int, long and float values and shows each as it is.
	/// </summary>
	public object Number
	{
		set
		{
			number = System.Convert.ToSingle(value);
			label.text = string.Format(format, value);
		}
	}

	/// <summary>
	/// The float value, for tweens.
	/// </summary>
	public float FNumber
	{
		get { return number; }
		set { Number = value; }
	}
}

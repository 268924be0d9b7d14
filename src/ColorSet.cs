/*
 * Pairs a 32-bit colour with a name string; the colour has no setter, but _clsName is a public
 * field.
 */
using UnityEngine;

public class ColorSet 
{
	private Color32 _color;

    public string _clsName;
    
    public Color32 color
    {
		get { return _color; }
	}
    public string clsName
    {
		get { return _clsName; }
	}

    public ColorSet(Color32 color, string clsName)
    {
		_color = color;
        _clsName = clsName;
    }
}

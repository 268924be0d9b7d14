/*
 * Holds two Sequences; tween is fixed by the constructor, but _reverseTween is a public field and
 * can be replaced later.
 */
using DG.Tweening;

public class TweenNode
{
    private Sequence _tween;
    public Sequence tween
    {
        get {
            return _tween;
        }
    }
    public Sequence _reverseTween;
    public Sequence reverseTween
    {
        get
        {
            return _reverseTween;
        }
    }

    public TweenNode(Sequence tween, Sequence reverseTween)
    {
        _tween = tween;
        _reverseTween = reverseTween;
    }
}

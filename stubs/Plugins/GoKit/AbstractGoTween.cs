// Stand-in for GoKit's AbstractGoTween: the base type that completion handlers receive.
public abstract class AbstractGoTween
{
}

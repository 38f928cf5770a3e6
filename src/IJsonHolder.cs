/// <summary>
/// What the battle scenes' JSON holders are: each keeps its scene's server answers.
/// </summary>
public interface IJsonHolder
{
}

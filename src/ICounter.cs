/// <summary>
/// A HUD counter that HUDMgr restarts with each run and updates every frame.
/// </summary>
public interface ICounter
{
    void Restart();

    void Update(float deltaTime);
}

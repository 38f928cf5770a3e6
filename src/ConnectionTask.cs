/*
 * Base for batched requests: subclasses override Init to fill apis, and Run calls Init and then
 * queues the whole array with the dispatcher.
 */
using UnityEngine;

public abstract class ConnectionTask
{
    protected Aries.Http.APIRequest[] apis;

    public virtual void Init()
    {
        apis = null;
        Debug.LogWarning("Override Init Method!");
    }

    public virtual void Run()
    {
        Init();
        Aries.Http.APIClient.RegistAPI(apis);
    }

    public virtual bool IsWorking
    {
        get { return Aries.Http.APIClient.IsWorking; }
    }
}

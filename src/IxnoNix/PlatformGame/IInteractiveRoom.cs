/*
 * Contract for a room that takes requests, yes/no questions and info queries from its objects.
 */
namespace IxnoNix.PlatformGame
{
    public interface IInteractiveRoom<T_OBJECT>
    {
        void SendRequest(T_OBJECT aSender, object aRequest);
        bool RequestAnswer(T_OBJECT aSender, object aQuestion);
        object RequestInfo(T_OBJECT aSender, object aArgument);
    }
}

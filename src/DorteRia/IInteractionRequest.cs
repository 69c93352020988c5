namespace DorteRia
{
    /// <summary>
    /// What a character sends through its active collider to the ones it touches (HitDef, for instance).
    /// </summary>
    public interface IInteractionRequest
    {
    }
}

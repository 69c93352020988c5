/*
 * Moves a single coordinate with semi-implicit Euler integration: force updates the velocity
 * first, and then the new velocity moves X.
 */
namespace IxnoNix.Framework.Utils.Physic
{
    public class UnidimensionalParticle : IUpdateable
    {
        public float X { get; set; }
        public float Vel { get; set; }
        public float Force { get; set; }

        public void Update(float aDeltaTime)
        {
            Vel += Force * aDeltaTime;
            X += Vel * aDeltaTime;
        }
    }
}

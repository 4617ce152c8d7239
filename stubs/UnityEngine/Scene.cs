// Stand-in for the Unity engine (not the engine itself): scene objects and the components that the scripts use.
using System;

namespace UnityEngine
{
    public class GameObject
    {
        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new() => new T { transform = transform };
    }

    public class Component
    {
        public Transform transform { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Transform parent { get; set; }
        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.Euler(0, 0, 0);

        /// <summary>A child's world position follows its parent; only objects without a parent are placed by it.</summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = value;
        }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
    }

    /// <summary>Holds the particles that the scripts set; nothing is simulated or drawn.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float startSize;
        }

        Particle[] particles = new Particle[0];
        // As in the engine, the particle calls belong to the thread that runs the frames.
        readonly System.Threading.Thread mainThread = System.Threading.Thread.CurrentThread;

        public int particleCount => particles.Length;
        public bool isPaused { get; private set; }

        public void Emit(int count) => Array.Resize(ref particles, particles.Length + count);

        public int GetParticles(Particle[] destination)
        {
            int count = Math.Min(particles.Length, destination.Length);
            Array.Copy(particles, destination, count);
            return count;
        }

        public void SetParticles(Particle[] source, int size)
        {
            Array.Resize(ref particles, size);
            Array.Copy(source, particles, size);
        }

        public void Clear() => particles = new Particle[0];

        public void Pause()
        {
            if (System.Threading.Thread.CurrentThread != mainThread) throw new InvalidOperationException("Pause can only be called from the main thread");
            isPaused = true;
        }
    }

    /// <summary>Holds the vertices of a line; nothing is drawn.</summary>
    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }
}

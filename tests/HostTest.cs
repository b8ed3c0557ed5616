using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in's scene is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on an empty scene and reads what the host printed.
public abstract class HostTest : IDisposable
{
    readonly StringWriter m_Out = new StringWriter();
    readonly TextWriter m_Writer;
    readonly TextWriter m_OldOut = Console.Out, m_OldError = Console.Error;

    protected HostTest()
    {
        StandIn.Reset();
        m_Writer = TextWriter.Synchronized(m_Out);
        Console.SetOut(m_Writer);
        Console.SetError(m_Writer);
    }

    protected string Output
    {
        get
        {
            lock (m_Writer)
                return m_Out.ToString();
        }
    }

    protected static void Step(int frames, float deltaTime)
    {
        for (int i = 0; i < frames; i++)
            StandIn.Step(deltaTime);
    }

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).sqrMagnitude < 1e-6f, "expected " + expected + " but was " + actual);
    }

    public virtual void Dispose()
    {
        Console.SetOut(m_OldOut);
        Console.SetError(m_OldError);
    }
}

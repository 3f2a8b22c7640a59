/*
 * Runs an action inside one SceneKit transaction, so the scene changes it makes are applied
 * together.
 */
using System;
using SceneKit;

namespace Circuit2
{
    /// <summary>
    /// Changes to the scene made together.
    /// </summary>
    public static class Transaction
    {
        public static void Wrap(Action action)
        {
            SCNTransaction.Begin();
            try
            {
                action();
            }
            finally
            {
                // Committing in finally closes the transaction even when the action throws.
                SCNTransaction.Commit();
            }
        }
    }
}

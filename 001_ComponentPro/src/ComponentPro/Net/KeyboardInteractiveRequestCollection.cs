using System;
using System.Collections.ObjectModel;

namespace ComponentPro.Net
{
    /// <summary>
    /// The prompts of one keyboard-interactive round, in the server's order.
    /// </summary>
    [Serializable]
    public class KeyboardInteractiveRequestCollection : ReadOnlyCollection<KeyboardInteractiveRequest>
    {
        internal KeyboardInteractiveRequestCollection(string[] prompts, bool[] echos)
            : base(new KeyboardInteractiveRequest[prompts.Length])
        {
            // A prompt whose echo flag is false is a secret one.
            for (int i = 0; i < prompts.Length; i++)
                Items[i] = new KeyboardInteractiveRequest(prompts[i], !echos[i]);
        }
    }
}

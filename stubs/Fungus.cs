// Stand-in for Fungus's Flowchart: named blocks, each a coroutine body, optionally started by a Message Received
// name. AddBlock is the host's call, in place of the blocks drawn in the Fungus editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fungus
{
    public class Flowchart : MonoBehaviour
    {
        class Block
        {
            public string message;
            public Func<IEnumerator> body;
            public bool executing;
        }

        readonly Dictionary<string, Block> blocks = new Dictionary<string, Block>();

        public void AddBlock(string blockName, Func<IEnumerator> body, string message = null) =>
            blocks[blockName] = new Block { message = message, body = body };

        public bool ExecuteBlock(string blockName)
        {
            if (!blocks.TryGetValue(blockName, out Block block))
            {
                Debug.LogError($"Block {blockName} does not exist");
                return false;
            }
            if (block.executing)
            {
                Debug.LogWarning($"Block {blockName} is already executing");
                return false;
            }
            block.executing = true;
            StartCoroutine(Execute(block));
            return true;
        }

        IEnumerator Execute(Block block)
        {
            yield return block.body();
            block.executing = false;
        }

        public bool HasExecutingBlocks() => blocks.Values.Any(b => b.executing);

        public static void BroadcastFungusMessage(string messageName)
        {
            foreach (var flowchart in FindObjectsOfType<Flowchart>())
                foreach (var entry in flowchart.blocks.Where(b => b.Value.message == messageName).ToArray())
                    flowchart.ExecuteBlock(entry.Key);
        }
    }
}

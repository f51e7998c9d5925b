using System;
using System.Linq;
using UnityEngine;
using Xunit;
namespace Tests
{
    public class ScratchBoard
    {
        [Fact]
        public void Where()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.name == "PlayButton").Tap();
                game.Run(3000);
                GameController.JumpToFirstBoard();
                GameController c = null;
                for (int i = 0; i < 3000 && !((c = UnityEngine.Object.FindObjectOfType<GameController>()) != null && c.IsInitialized() && !c.IsProcessing()); i++) Host.Frame();
                for (int k = 0; k < 40 && !c.IsGameOver(); k++)
                {
                    for (int i = 0; i < 5; i++) Host.Frame();
                    var ms = c.Grid.GetAvailableMoves(); if (ms.Length > 0) c.OnPlayerMove(ms[0]);
                    for (int i = 0; i < 3000 && c.IsProcessing() && !c.IsGameOver(); i++) Host.Frame();
                }
                for (int i = 0; i < 900; i++) Host.Frame();
                foreach (var b in UnityEngine.Object.FindObjectsOfType<AutoSpriteControlBase>())
                    Console.WriteLine("WHERE " + b.name + " " + Camera.main.WorldToScreenPoint(b.transform.position) + " " + b.width + "x" + b.height + " layer " + b.gameObject.layer + " scale " + b.transform.lossyScale + " active " + b.gameObject.activeInHierarchy);
                Console.WriteLine("WHERE mask " + UIManager.instance.rayMask);
            }
        }
    }
}

/*
 * Title-screen behaviour for starting and resuming play. StartNewGame calls a GameState method,
 * creates the player card, and fills the card collection from a configured group plus a test deck.
 * It then loads a quest and passes its values to GameFlow. The three button handlers share one
 * sequence: a GameFlow call, getting or creating a shared runner from a prefab's _newGame.loaded,
 * then passing this gameObject to the same ObjectUtil call that HideTitleMenu makes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
//  Title
//  当游戏生成时隐藏

    public partial class Ui_Title : Ui_Generic
    {
        public void StartNewGame()
        {
            // Runs before anything is written to GameState, so the player card and collection
            // below are set after it.
            GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();
            GameState.PlayerStats = CardDraw.CreateCard("New Sprite Sheet",1);
            GameState.PlayerStats._name = "bt";
            // The group key comes from the newly created player card and is used for both the deck
            // and hero lookups.
            string initCardsGrp = GameState.PlayerStats.ijjjjijjjijiijjiijjjijiiijjjjjijiiijijiiijijjii()._initCardsGrp;
            //加载全部卡组
            string[] lsArr_Deck;   //卡牌组合数组
            Cfg_Vals.jiijiiiiijiiijjijjjjjjjjijiijjjijjjjjjjijjjjjjj()._initCardsGrp.TryGetValue(initCardsGrp,out lsArr_Deck); //查找Group
            // If the key is missing, TryGetValue leaves the array null, so no cards are added, not
            // even the test deck.
            if(lsArr_Deck != null) //如果找到了
            {
                // Index 0 is skipped, so a 4-entry group adds 3 cards, each created with 0.
                for(int i = 1; i < lsArr_Deck.Length; i++) //Skip First
                {
                    GameState.CardCollection.Add(CardDraw.CreateCard(lsArr_Deck[i],0));
                }
                string[] testDeck = Main.iiijjjijjijiijijiiijijjijjjjjiiijjjijjijijiiiij._testDeck;
                // The test deck also skips index 0, but its cards are created with 1.
                for(int i = 1; i < testDeck.Length; i++)
                {
                    GameState.CardCollection.Add(CardDraw.CreateCard(testDeck[i],1));
                }
            }
            //加载英雄牌库
            string[] heroCards;  //英雄卡牌
            Cfg_Vals.ijijjijiijjjijjjiijiiiijiiijiijjijjiiijjijiiijj()._lvHeroCardsTag.TryGetValue(initCardsGrp,out heroCards); //查找Group

            //加载任务
            Json_Quest quest = Cfg_Quest.jjijjijjjiijiijjjjjjiiijjjjjjiijjiijijjjjijijji().jjijjijjijjijijiiijjjijijjiijjjjijjiiiijjjijjij(""); //载入第一个任务
            // The quest comes from an empty-string lookup, and two of its values go to GameFlow.
            GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij("Ⅵ",quest.jiiijjijjjjiijjiijijijjiijjijjjijijiiijjjjiiiii(),quest.jiiijijjijiiijijjiijijjjjjiiijjiiiijjjjijijjiji(),"wall",true,ijiiijjiiiiijiiiiiijijiijiiijjjiiijjiijjijjjiij);
        }
        private void HideTitleMenu()
        {
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(base.gameObject);
        }
        private void OnStartClicked()
        {
            GameFlow.iiijijijijjjijjiiiijjjijjiijjjijjijjiiiijjiijii();
            // These handlers differ only in which Cfg_BasePfb accessor supplies the runner prefab.
            SharedRunner.GetOrCreate(Cfg_BasePfb.jijiijijiiiijijijjijjjjjjjjjiijiiijiiijiiijjjji().iiijijijijjijijiiijjjijiijjiiiiiijiijjijijjiiii()._newGame.loaded);
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(base.gameObject);

        }
        private void OnLoadGameClicked()
        {
            GameFlow.iiijijijijjjijjiiiijjjijjiijjjijjijjiiiijjiijii();
            SharedRunner.GetOrCreate(Cfg_BasePfb.ijiiiijjijijjijjiiijjjiijjjjjiiiiiiiijiijjiiiii().jjjiijjijjjjijiijiijjiijijjjjijjijijiiijjjijiii()._newGame.loaded);
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(base.gameObject);

        }
        private void OnContinueClicked()
        {
            GameFlow.iiijijijijjjijjiiiijjjijjiijjjijjijjiiiijjiijii();
            SharedRunner.GetOrCreate(Cfg_BasePfb.jijjjijjjiijiiiijjjiiiiijiijijiiijijjjjijjjijjj().jjjiijjijjjjijiijiijjiijijjjjijjijijiiijjjijiii()._newGame.loaded);
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(base.gameObject);

        }
    }
}

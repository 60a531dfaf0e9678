/*
 * Game data whose only addition to GameData is a 2D offset.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.DataStructures
{
   public class SlaveData : GameData
   {
       public SlaveData()
           :base()
       {

       }

       public Vector2 m_offset;
   }
}

/*
 * Formats a room array into a log string: a heading followed by one line per room with its name,
 * open flag and player count; an empty array yields only the heading.
 */
using System;
using System.Text;
using Photon.Pun;
using Photon.Realtime;

namespace Networking
{
    public static class SessionUtils
    {
        public static string GetRoomsInfoLog(RoomInfo[] rooms)
        {
            StringBuilder sb = new StringBuilder("Available rooms: ");

            for (int i = 0; i < rooms.Length; i++)
            {
                sb.Append(Environment.NewLine);
                sb.Append(rooms[i].Name);
                sb.Append(" :: IsOpen: ")
                    .Append(rooms[i].IsOpen.ToString())
                    .Append(" PlayerCount: ")
                    .Append(rooms[i].PlayerCount);
            }

            return sb.ToString();
         }
    }
}

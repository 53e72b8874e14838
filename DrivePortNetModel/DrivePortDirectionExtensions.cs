/*
 * Turns a movement direction into a fixed two-byte fragment for DMX output: DOWN sets the first
 * byte to 0xFF, UP sets the second, and HALT leaves both at 0x00.
 */
using System;

namespace DrivePortNetModel
{
    public static class DrivePortDirectionExtensions
    {

        public static byte[] DmxFragment(this DrivePortDirection direction)
        {
            byte[] result;

            switch (direction)
            {
                case DrivePortDirection.DOWN:
                    result = new byte[] { 0xFF, 0x00 };
                    break;
                case DrivePortDirection.UP:
                    result = new byte[] { 0x00, 0xFF };
                    break;
                case DrivePortDirection.HALT:
                    result = new byte[] { 0x00, 0x00 };
                    break;
                // TARGET is rejected with its own message because it has no fixed byte pair, so
                // callers must handle it before asking for a fragment.
                case DrivePortDirection.TARGET:
                    throw new Exception("TARGET direction has no static fragment");
                default:
                    throw new ArgumentException($"No Fragment specified for DrivePortDirection: {direction}");
            }

            return result;
        }

    }
}

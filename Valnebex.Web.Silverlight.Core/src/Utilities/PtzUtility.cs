/*
 * Turns a mouse position on a control into a pan, tilt or zoom command with two numeric
 * parameters. A zoom bar of the given size is centred in the control. A point in its left half
 * gives ZoomIn and a point in its right half gives ZoomOut. Outside the bar, the sides the point
 * lies beyond select a pan, tilt or diagonal command. Each parameter is the distance past the
 * bar's edge, as a whole percentage of the gap between that edge and the control's edge.
 */
using System;
using System.Windows;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;


namespace Valnebex.Web.Silverlight.Core.Utilities
{
    public class PtzUtility
    {
        static public bool GeneratePtzCommand(Point ptMouseLocation, double dWidth, double dHeight, double dZoomBarWidth, double dZoomBarHeight, 
                                              out PtzCommandEnum command, out ulong nParam1, out ulong nParam2)
        {
            double dParam1 = 0;
            double dParam2 = 0;
            bool bAbove = false;
            bool bBelow = false;
            bool bLeft = false;
            bool bRight = false;
            double dNumerator = 0;
            double dDenom = 0;

            // These defaults mean every out parameter is set before any return. Zoom commands keep
            // both parameters at 0.
            command = PtzCommandEnum.PtzReserved;
            nParam1 = 0;
            nParam2 = 0;           

            // Example: a 200x100 control with a 40x20 bar gives a bar running from (80,40) to
            // (120,60).
            Rect rectZoomBar = new Rect((dWidth / 2) - (dZoomBarWidth / 2), (dHeight / 2) - (dZoomBarHeight/ 2), dZoomBarWidth, dZoomBarHeight);
            if(rectZoomBar.Contains(ptMouseLocation))
            {
                // With that bar, X=90 is left of the midpoint 100 and gives ZoomIn, while X=110
                // gives ZoomOut. Points on the edges count as inside, because Rect.Contains
                // includes them.
                if(ptMouseLocation.X < rectZoomBar.Left + rectZoomBar.Width/2)
                    command = PtzCommandEnum.ZoomIn;
                else
                    command = PtzCommandEnum.ZoomOut;

                return true;
            }

            if (ptMouseLocation.Y < rectZoomBar.Top)
                bAbove = true;

            if (ptMouseLocation.Y > rectZoomBar.Bottom)
                bBelow = true;

            if (ptMouseLocation.X < rectZoomBar.Left)
                bLeft = true;

            if (ptMouseLocation.X > rectZoomBar.Right)
                bRight = true;

            // Example: X=40 gives (80-40)/80*100 = 50, so dParam1 is 50. The cast to ulong
            // truncates, so 49.9 would become 49.
            if (bLeft)
            {
                dNumerator = rectZoomBar.Left - ptMouseLocation.X;
                dDenom = rectZoomBar.Left - 0;
                double dPercentage = dNumerator / dDenom * 100;
                dParam1 = (ulong)dPercentage;
            }

            if (bRight)
            {
                dNumerator = ptMouseLocation.X - rectZoomBar.Right;
                dDenom = dWidth - rectZoomBar.Right;
                double dPercentage = dNumerator / dDenom * 100;
                dParam1 = (ulong)dPercentage;
            }

            // The vertical distance goes into dParam2 the same way: Y=20 gives (40-20)/40*100 =
            // 50.
            if (bAbove)
            {
                dNumerator = rectZoomBar.Top - ptMouseLocation.Y;
                dDenom = rectZoomBar.Top - 0;
                double dPercentage = dNumerator / dDenom * 100;
                dParam2 = (ulong)dPercentage;
            }

            if (bBelow)
            {
                dNumerator = ptMouseLocation.Y - rectZoomBar.Bottom;
                dDenom = dHeight - rectZoomBar.Bottom;
                double dPercentage = dNumerator / dDenom * 100;
                dParam2 = (ulong)dPercentage;
            }

            // Diagonal commands send the horizontal percentage in nParam1 and the vertical one in
            // nParam2. A pure pan uses nParam1 only.
            if (bLeft)
            {
                if (bAbove || bBelow)
                {
                    if (bAbove)
                        command = PtzCommandEnum.PanLeftTiltUp;
                    else if (bBelow)
                        command = PtzCommandEnum.PanLeftTiltDown;

                    nParam1 = (ulong)dParam1;
                    nParam2 = (ulong)dParam2;
                }
                else
                {
                    command = PtzCommandEnum.PanLeft;
                    nParam1 = (ulong)dParam1;
                }
            }

            else if (bRight)
            {
                if (bAbove || bBelow)
                {
                    if (bAbove)
                        command = PtzCommandEnum.PanRightTiltUp;
                    else if (bBelow)
                        command = PtzCommandEnum.PanRightTiltDown;

                    nParam1 = (ulong)dParam1;
                    nParam2 = (ulong)dParam2;
                }
                else
                {
                    command = PtzCommandEnum.PanRight;
                    nParam1 = (ulong)dParam1;
                }
            }

            else if (bAbove)
            {
                // A pure tilt puts the vertical percentage in nParam1, not nParam2, and leaves
                // nParam2 at 0.
                command = PtzCommandEnum.TiltUp;
                nParam1 = (ulong)dParam2;
            }

            else if (bBelow)
            {
                command = PtzCommandEnum.TiltDown;
                nParam1 = (ulong)dParam2;
            }

            // Returns true on every path, so the result never signals a failure.
            return true;
        }
    }
}

/*
 * Aligns the selected canvas elements against edges of a reference element, using the target and
 * the edge array returned by FindAlignmentTarget. Each handler first copies the selection into a
 * new list and records it as a HistoryItem with a horizontal or vertical action label, and only
 * then moves elements. Controls, the border types, ellipses and rectangles are moved by setting
 * Canvas.Left or Canvas.Top from their Width or Height. Path and Polyline elements are moved by
 * shifting every point by the gap between their point bounding box and the target edge.
 * SetHorizontalMiddle does this work for centring, while the edge handlers carry the same steps
 * inline; after a move, a single selected element is passed to dots.SetSource.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Fluent;
using Microsoft.Win32;
using VisualEditor.Tools;
using System.Windows.Interop;
using System.IO.Compression;
using ColorConverter = System.Windows.Media.ColorConverter;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Line = System.Windows.Shapes.Line;
using Panel = System.Windows.Controls.Panel;
using MessageBox = System.Windows.MessageBox;
using VisualEditor.ShapesExtension;

namespace VisualEditor
{
    public partial class MainWindow
    {
        #region Alignment/центровка

        /// <summary>
        /// проиходит выравнивания объетов по горизонтали,
        /// по правой границе относительно левого верхнего.
        /// </summary>
        private void AlignRigthToLeft_Click(object sender, RoutedEventArgs e)
        {
            // The handler does nothing when no tool is active or the selection is empty.
            // FindAlignmentTarget is reached only after this check, so it is called with at least
            // one selected element.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                // In these handlers index 0 is read as the top edge, index 1 as the left edge and
                // index 2 as the right edge of the target. The element returned through
                // target is skipped below, so it stays where it is.
                double[] coordinatesFE = FindAlignmentTarget(out target);

                // FEQueue is a new list holding the same element references as Selection. Later
                // changes to which elements are selected therefore do not alter the list stored in
                // the history entry.
                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                // The history entry is added before any element is moved, so the call sees every
                // element at its position from before the alignment. Remove = false and IsGroup =
                // 0 are passed as they stand.
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по горизонтали" });
                foreach (var item in selectedTool.Selection)
                {
                    // The target is skipped because this rule would move it too. Placing its own
                    // right edge on its own left edge would shift it left by its full width.
                    if (item != target)
                    {

                        // Only these box-like types are positioned through Canvas.Left. Paths and
                        // polylines are handled in the branches below, and an element of any other
                        // type is left where it is.
                        if (item is Control || item is GroupBorder || item is ImageBorder || item is ButtonLinkBorder || item is System.Windows.Shapes.Ellipse || item is System.Windows.Shapes.Rectangle)
                        {
                            // This puts the element's right edge on the target's left edge. With
                            // the left edge at 100 and Width 40, Canvas.Left becomes 60, so the
                            // element spans 60 to 100. Width must hold a number for this to give a
                            // position.
                            item.SetValue(Canvas.LeftProperty, coordinatesFE[1] - item.Width);
                        }
                        else if (item is System.Windows.Shapes.Path)
                        {
                            System.Windows.Shapes.Path path = item as System.Windows.Shapes.Path;
                            // The points from GetSegment are copied into an array. Reading index 0
                            // below needs at least one point; with an empty set the indexer throws
                            // before anything is moved.
                            Point[] figurePoints = path.GetSegment().Points.ToArray();
                            double minY = figurePoints[0].Y;
                            double maxY = figurePoints[0].Y;
                            double minX = figurePoints[0].X;
                            double maxX = figurePoints[0].X;

                            // A single pass over all points finds the bounding box. It starts from
                            // the first point so that the extremes are always real coordinates of
                            // the shape.
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                if (figurePoints[i].Y < minY)
                                {
                                    minY = figurePoints[i].Y;
                                }

                                if (figurePoints[i].X < minX)
                                {
                                    minX = figurePoints[i].X;
                                }

                                if (figurePoints[i].X > maxX)
                                {
                                    maxX = figurePoints[i].X;
                                }

                                if (figurePoints[i].Y > maxY)
                                {
                                    maxY = figurePoints[i].Y;
                                }
                            }

                            // Shifting by maxX minus the target's left edge puts the rightmost
                            // point on that edge. With maxX 250 and a left edge of 100 the
                            // difference is 150, every X drops by 150, and the outline keeps its
                            // form.
                            double difference = maxX - coordinatesFE[1];
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                // Assigning to figurePoints[i].X changes the array element in
                                // place, because Point is a struct stored directly in the array.
                                figurePoints[i].X = figurePoints[i].X - difference;
                            }

                            // The shifted points go into a new PolyLineSegment inside one closed
                            // PathFigure that starts at the first shifted point. Assigning the new
                            // PathGeometry to Data replaces the geometry the path held before.
                            PolyLineSegment segment = new PolyLineSegment();
                            segment.Points = new PointCollection(figurePoints);

                            PathFigure figure = new PathFigure();
                            figure.IsClosed = true;
                            figure.StartPoint = figurePoints[0];
                            figure.Segments.Add(segment);

                            PathGeometry geometry = new PathGeometry();
                            geometry.Figures.Add(figure);

                            path.Data = geometry;
                        }
                        else if (item is System.Windows.Shapes.Polyline)
                        {
                            System.Windows.Shapes.Polyline poly = item as System.Windows.Shapes.Polyline;
                            // figurePoints is a separate array of Point values, so it still holds
                            // every vertex after poly.Points is cleared below.
                            Point[] figurePoints = poly.Points.ToArray();
                            double minY = figurePoints[0].Y;
                            double maxY = figurePoints[0].Y;
                            double minX = figurePoints[0].X;
                            double maxX = figurePoints[0].X;

                            foreach (var point in poly.Points)
                            {
                                if (point.Y < minY)
                                {
                                    minY = point.Y;
                                }

                                if (point.X < minX)
                                {
                                    minX = point.X;
                                }

                                if (point.X > maxX)
                                {
                                    maxX = point.X;
                                }

                                if (point.Y > maxY)
                                {
                                    maxY = point.Y;
                                }
                            }

                            // The collection is emptied only after the bounds were read from it,
                            // since the loop above iterates poly.Points directly. The shifted
                            // vertices are then added back in their original order.
                            poly.Points.Clear();

                            // The same right-edge rule applies as for paths: the rightmost vertex
                            // ends on the target's left edge, and every other vertex moves by the
                            // same amount.
                            double difference = maxX - coordinatesFE[1];
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                figurePoints[i].X = figurePoints[i].X - difference;
                                poly.Points.Add(figurePoints[i]);
                            }
                        }
                    }
                }
                // When exactly one element is selected, it is passed to dots.SetSource again after
                // it has moved. With several selected elements this call is not made.
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }


        /// <summary>
        /// Выравнивание объектов по левому краю.
        /// </summary>
        private void AlignLeft_Click(object sender, RoutedEventArgs e)
        {
            // The guard matches the other handlers. Here the target is not skipped in the loop, so
            // it also receives the computed left position.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                double[] coordinatesFE = FindAlignmentTarget(out target);

                // The selection is copied for the history entry before anything moves, in the same
                // order of steps as the other handlers.
                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по горизонтали" });
                foreach (var item in selectedTool.Selection)
                {
                    if (item is Control || item is GroupBorder || item is ImageBorder || item is ButtonLinkBorder || item is System.Windows.Shapes.Ellipse || item is System.Windows.Shapes.Rectangle)
                    {
                        // This puts the element's left edge on the target's left edge. No width is
                        // involved, so only Canvas.Left changes and Canvas.Top stays as it was.
                        item.SetValue(Canvas.LeftProperty, coordinatesFE[1]);
                    }
                    else if (item is System.Windows.Shapes.Path)
                    {
                        System.Windows.Shapes.Path path = item as System.Windows.Shapes.Path;
                        // At least one point is required here, as index 0 seeds the bounds below.
                        Point[] figurePoints = path.GetSegment().Points.ToArray();
                        double minY = figurePoints[0].Y;
                        double maxY = figurePoints[0].Y;
                        double minX = figurePoints[0].X;
                        double maxX = figurePoints[0].X;

                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            if (figurePoints[i].Y < minY)
                            {
                                minY = figurePoints[i].Y;
                            }

                            if (figurePoints[i].X < minX)
                            {
                                minX = figurePoints[i].X;
                            }

                            if (figurePoints[i].X > maxX)
                            {
                                maxX = figurePoints[i].X;
                            }

                            if (figurePoints[i].Y > maxY)
                            {
                                maxY = figurePoints[i].Y;
                            }
                        }

                        // The difference is minX minus the target's left edge. With minX 30 and a
                        // left edge of 100 it is -70, so subtracting it adds 70 to every X and the
                        // leftmost point lands on 100.
                        double difference = minX - coordinatesFE[1];
                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            figurePoints[i].X = figurePoints[i].X - difference;
                        }

                        // The path is rebuilt as one closed figure from the shifted points, in the
                        // same way as in the other handlers.
                        PolyLineSegment segment = new PolyLineSegment();
                        segment.Points = new PointCollection(figurePoints);

                        PathFigure figure = new PathFigure();
                        figure.IsClosed = true;
                        figure.StartPoint = figurePoints[0];
                        figure.Segments.Add(segment);

                        PathGeometry geometry = new PathGeometry();
                        geometry.Figures.Add(figure);

                        path.Data = geometry;
                    }
                    else if (item is System.Windows.Shapes.Polyline)
                    {
                        System.Windows.Shapes.Polyline poly = item as System.Windows.Shapes.Polyline;
                        // The vertices are copied into their own array first, because poly.Points
                        // is cleared before they are written back.
                        Point[] figurePoints = poly.Points.ToArray();
                        double minY = figurePoints[0].Y;
                        double maxY = figurePoints[0].Y;
                        double minX = figurePoints[0].X;
                        double maxX = figurePoints[0].X;

                        foreach (var point in poly.Points)
                        {
                            if (point.Y < minY)
                            {
                                minY = point.Y;
                            }

                            if (point.X < minX)
                            {
                                minX = point.X;
                            }

                            if (point.X > maxX)
                            {
                                maxX = point.X;
                            }

                            if (point.Y > maxY)
                            {
                                maxY = point.Y;
                            }
                        }

                        // The clear must come after the bounds loop, which reads poly.Points
                        // directly.
                        poly.Points.Clear();

                        // The leftmost vertex ends on the target's left edge. With minX 30 and a
                        // left edge of 100 every vertex moves right by 70.
                        double difference = minX - coordinatesFE[1];
                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            figurePoints[i].X = figurePoints[i].X - difference;
                            poly.Points.Add(figurePoints[i]);
                        }
                    }
                }
                // The single selected element is passed to dots.SetSource again once its position
                // has changed.
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }


        /// <summary>
        /// Метод центрирования обьектов в пространстве по горизонтали.
        /// </summary>
        private void AlignHorizontalCenter_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without an active tool or a selected element; every other path
            // through this handler moves all selected elements.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                double[] coordinatesFE = FindAlignmentTarget(out target);
                // midPoint lies halfway between the target's left and right edges. With left 100
                // and right 300 it is 100 + (300 − 100) / 2 = 200.
                double midPoint = coordinatesFE[1] + ((coordinatesFE[2] - coordinatesFE[1]) / 2);

                // FEQueue is a fresh list with the selected references, recorded before the
                // centring loop runs.
                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                // The entry uses the same horizontal action label as the edge handlers.
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по горизонтали" });
                // Every selected element, the target included, is centred on the same midPoint.
                // midPoint was fixed before the loop, so moving the target does not change where
                // the others go.
                foreach (var item in selectedTool.Selection)
                {
                    // Each element is moved on its own. The order of the selection does not affect
                    // the result, because every element is measured against the precomputed
                    // midPoint.
                    SetHorizontalMiddle(midPoint, item);
                }
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }

        /// <summary>
        /// Moves one element so that its horizontal centre sits on midPoint and leaves its vertical
        /// position alone. Box-like types use Width, paths and polylines use the centre of their
        /// point bounds, and elements of other types are not moved.
        /// </summary>
        private static void SetHorizontalMiddle(double midPoint, FrameworkElement FE)
        {
            if (FE is Control || FE is GroupBorder || FE is ImageBorder || FE is ButtonLinkBorder || FE is System.Windows.Shapes.Ellipse || FE is System.Windows.Shapes.Rectangle)
            {
                // With midPoint 200 and Width 60, Canvas.Left becomes 170, so the element spans
                // 170 to 230. Width must hold a number for this to give a position.
                FE.SetValue(Canvas.LeftProperty, midPoint - (FE.Width / 2));
            }
            else if (FE is System.Windows.Shapes.Path)
            {
                System.Windows.Shapes.Path path = FE as System.Windows.Shapes.Path;
                // The point array must not be empty, since index 0 seeds the bounds.
                Point[] figurePoints = path.GetSegment().Points.ToArray();
                double minY = figurePoints[0].Y;
                double maxY = figurePoints[0].Y;
                double minX = figurePoints[0].X;
                double maxX = figurePoints[0].X;

                for (int i = 0; i < figurePoints.Length; i++)
                {
                    if (figurePoints[i].Y < minY)
                    {
                        minY = figurePoints[i].Y;
                    }

                    if (figurePoints[i].X < minX)
                    {
                        minX = figurePoints[i].X;
                    }

                    if (figurePoints[i].X > maxX)
                    {
                        maxX = figurePoints[i].X;
                    }

                    if (figurePoints[i].Y > maxY)
                    {
                        maxY = figurePoints[i].Y;
                    }
                }

                // The difference is the centre of the point bounds minus midPoint. With minX 10
                // and maxX 50 the centre is 30 and the difference is -170, so every X moves right
                // by 170 and the centre lands on 200.
                double difference = (minX + ((maxX - minX) / 2)) - midPoint;
                for (int i = 0; i < figurePoints.Length; i++)
                {
                    figurePoints[i].X = figurePoints[i].X - difference;
                }

                // The shifted points become one closed figure in a new PathGeometry, which
                // replaces the path's Data.
                PolyLineSegment segment = new PolyLineSegment();
                segment.Points = new PointCollection(figurePoints);

                PathFigure figure = new PathFigure();
                figure.IsClosed = true;
                figure.StartPoint = figurePoints[0];
                figure.Segments.Add(segment);

                PathGeometry geometry = new PathGeometry();
                geometry.Figures.Add(figure);

                path.Data = geometry;
            }
            else if (FE is System.Windows.Shapes.Polyline)
            {
                System.Windows.Shapes.Polyline poly = FE as System.Windows.Shapes.Polyline;
                // This is a copy of the vertices, kept so that they survive the clear below.
                Point[] figurePoints = poly.Points.ToArray();
                double minY = figurePoints[0].Y;
                double maxY = figurePoints[0].Y;
                double minX = figurePoints[0].X;
                double maxX = figurePoints[0].X;

                foreach (var point in poly.Points)
                {
                    if (point.Y < minY)
                    {
                        minY = point.Y;
                    }

                    if (point.X < minX)
                    {
                        minX = point.X;
                    }

                    if (point.X > maxX)
                    {
                        maxX = point.X;
                    }

                    if (point.Y > maxY)
                    {
                        maxY = point.Y;
                    }
                }

                // The clear comes after the bounds loop, which iterates poly.Points itself.
                poly.Points.Clear();

                // This uses the same centre formula as for paths. Vertices are re-added in their
                // original order, each moved by the same amount along X only.
                double difference = (minX + ((maxX - minX) / 2)) - midPoint;
                for (int i = 0; i < figurePoints.Length; i++)
                {
                    figurePoints[i].X = figurePoints[i].X - difference;
                    poly.Points.Add(figurePoints[i]);
                }
            }
        }

        /// <summary>
        /// Выравнивание объектов по правому краю.
        /// </summary>
        private void AlignRight_Click(object sender, RoutedEventArgs e)
        {
            // The handler is skipped when no tool is active or nothing is selected. The target is
            // not excluded in the loop, so it is also placed by the right-edge rule.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                // In this handler only index 2, read as the target's right edge, is used.
                double[] coordinatesFE = FindAlignmentTarget(out target);

                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                // The history entry is recorded before the loop moves any element.
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по горизонтали" });
                foreach (var item in selectedTool.Selection)
                {
                    if (item is Control || item is GroupBorder || item is ImageBorder || item is ButtonLinkBorder || item is System.Windows.Shapes.Ellipse || item is System.Windows.Shapes.Rectangle)
                    {
                        // This puts the element's right edge on the target's right edge. With a
                        // right edge of 300 and Width 40, Canvas.Left becomes 260.
                        item.SetValue(Canvas.LeftProperty, coordinatesFE[2] - item.Width);
                    }
                    else if (item is System.Windows.Shapes.Path)
                    {
                        System.Windows.Shapes.Path path = item as System.Windows.Shapes.Path;
                        // At least one point is required, since index 0 seeds the bounds.
                        Point[] figurePoints = path.GetSegment().Points.ToArray();
                        double minY = figurePoints[0].Y;
                        double maxY = figurePoints[0].Y;
                        double minX = figurePoints[0].X;
                        double maxX = figurePoints[0].X;

                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            if (figurePoints[i].Y < minY)
                            {
                                minY = figurePoints[i].Y;
                            }

                            if (figurePoints[i].X < minX)
                            {
                                minX = figurePoints[i].X;
                            }

                            if (figurePoints[i].X > maxX)
                            {
                                maxX = figurePoints[i].X;
                            }

                            if (figurePoints[i].Y > maxY)
                            {
                                maxY = figurePoints[i].Y;
                            }
                        }

                        // The difference is maxX minus the right edge. With maxX 320 and a right
                        // edge of 300 it is 20, so every X drops by 20 and the rightmost point
                        // lands on 300.
                        double difference = maxX - coordinatesFE[2];
                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            figurePoints[i].X = figurePoints[i].X - difference;
                        }

                        // The path is rebuilt as one closed figure from the shifted points and
                        // assigned to Data.
                        PolyLineSegment segment = new PolyLineSegment();
                        segment.Points = new PointCollection(figurePoints);

                        PathFigure figure = new PathFigure();
                        figure.IsClosed = true;
                        figure.StartPoint = figurePoints[0];
                        figure.Segments.Add(segment);

                        PathGeometry geometry = new PathGeometry();
                        geometry.Figures.Add(figure);

                        path.Data = geometry;
                    }
                    else if (item is System.Windows.Shapes.Polyline)
                    {
                        System.Windows.Shapes.Polyline poly = item as System.Windows.Shapes.Polyline;
                        // These are copied vertex values that are still available after
                        // poly.Points is cleared.
                        Point[] figurePoints = poly.Points.ToArray();
                        double minY = figurePoints[0].Y;
                        double maxY = figurePoints[0].Y;
                        double minX = figurePoints[0].X;
                        double maxX = figurePoints[0].X;

                        foreach (var point in poly.Points)
                        {
                            if (point.Y < minY)
                            {
                                minY = point.Y;
                            }

                            if (point.X < minX)
                            {
                                minX = point.X;
                            }

                            if (point.X > maxX)
                            {
                                maxX = point.X;
                            }

                            if (point.Y > maxY)
                            {
                                maxY = point.Y;
                            }
                        }

                        // The clear must follow the bounds loop, which reads the live collection.
                        poly.Points.Clear();

                        // The rightmost vertex ends on the target's right edge, and all other
                        // vertices shift by the same amount.
                        double difference = maxX - coordinatesFE[2];
                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            figurePoints[i].X = figurePoints[i].X - difference;
                            poly.Points.Add(figurePoints[i]);
                        }
                    }
                }
                // A lone selected element is passed to dots.SetSource after it has moved.
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }

        /// <summary>
        /// Выравнивание объектов левой границей по правому краю.
        /// </summary>
        private void AlignLeftToRight_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without an active tool or at least one selected element.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                // Index 2, the target's right edge, is the only edge this handler reads.
                double[] coordinatesFE = FindAlignmentTarget(out target);

                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                // The selection is recorded in history before any element changes position.
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по горизонтали" });
                foreach (var item in selectedTool.Selection)
                {
                    // The target is skipped. Otherwise its Canvas.Left would be set to its own
                    // right edge, which would move it right by its full width.
                    if (item != target)
                    {

                        if (item is Control || item is GroupBorder || item is ImageBorder || item is ButtonLinkBorder || item is System.Windows.Shapes.Ellipse || item is System.Windows.Shapes.Rectangle)
                        {
                            // This puts the element's left edge on the target's right edge, so the
                            // element starts where the target ends. No width is needed.
                            item.SetValue(Canvas.LeftProperty, coordinatesFE[2]);
                        }
                        else if (item is System.Windows.Shapes.Path)
                        {
                            System.Windows.Shapes.Path path = item as System.Windows.Shapes.Path;
                            // The point set must hold at least one point for the index-0 seed
                            // below.
                            Point[] figurePoints = path.GetSegment().Points.ToArray();
                            double minY = figurePoints[0].Y;
                            double maxY = figurePoints[0].Y;
                            double minX = figurePoints[0].X;
                            double maxX = figurePoints[0].X;

                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                if (figurePoints[i].Y < minY)
                                {
                                    minY = figurePoints[i].Y;
                                }

                                if (figurePoints[i].X < minX)
                                {
                                    minX = figurePoints[i].X;
                                }

                                if (figurePoints[i].X > maxX)
                                {
                                    maxX = figurePoints[i].X;
                                }

                                if (figurePoints[i].Y > maxY)
                                {
                                    maxY = figurePoints[i].Y;
                                }
                            }

                            // The difference is minX minus the right edge. With minX 50 and a
                            // right edge of 300 it is -250, so every X grows by 250 and the
                            // leftmost point lands on 300.
                            double difference = minX - coordinatesFE[2];
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                figurePoints[i].X = figurePoints[i].X - difference;
                            }

                            // The shifted points are wrapped in a new closed figure that replaces
                            // the path's geometry.
                            PolyLineSegment segment = new PolyLineSegment();
                            segment.Points = new PointCollection(figurePoints);

                            PathFigure figure = new PathFigure();
                            figure.IsClosed = true;
                            figure.StartPoint = figurePoints[0];
                            figure.Segments.Add(segment);

                            PathGeometry geometry = new PathGeometry();
                            geometry.Figures.Add(figure);

                            path.Data = geometry;
                        }
                        else if (item is System.Windows.Shapes.Polyline)
                        {
                            System.Windows.Shapes.Polyline poly = item as System.Windows.Shapes.Polyline;
                            // The vertices are copied first so that they survive clearing the
                            // collection.
                            Point[] figurePoints = poly.Points.ToArray();
                            double minY = figurePoints[0].Y;
                            double maxY = figurePoints[0].Y;
                            double minX = figurePoints[0].X;
                            double maxX = figurePoints[0].X;

                            foreach (var point in poly.Points)
                            {
                                if (point.Y < minY)
                                {
                                    minY = point.Y;
                                }

                                if (point.X < minX)
                                {
                                    minX = point.X;
                                }

                                if (point.X > maxX)
                                {
                                    maxX = point.X;
                                }

                                if (point.Y > maxY)
                                {
                                    maxY = point.Y;
                                }
                            }

                            // The clear comes only after the bounds were read from poly.Points.
                            poly.Points.Clear();

                            // The leftmost vertex lands on the target's right edge; Y values are
                            // unchanged.
                            double difference = minX - coordinatesFE[2];
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                figurePoints[i].X = figurePoints[i].X - difference;
                                poly.Points.Add(figurePoints[i]);
                            }
                        }
                    }
                }
                // The single selected element is passed to dots.SetSource again after the move.
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }

        /// <summary>
        /// Выравнивание объектов нижней границей по верхнему краю.
        /// </summary>
        private void AlignBottomToTop_Click(object sender, RoutedEventArgs e)
        {
            // The handler is skipped without an active tool or a selection. This one and AlignTop
            // move elements only along Y.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                // Only index 0, read as the target's top edge, is used here.
                double[] coordinatesFE = FindAlignmentTarget(out target);

                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                // The history entry carries the vertical action label and is added before anything
                // moves.
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по вертикали" });
                foreach (var item in selectedTool.Selection)
                {
                    // The target is skipped. Otherwise setting its Canvas.Top to its own top minus
                    // its height would lift it by its full height.
                    if (item != target)
                    {

                        if (item is Control || item is GroupBorder || item is ImageBorder || item is ButtonLinkBorder || item is System.Windows.Shapes.Ellipse || item is System.Windows.Shapes.Rectangle)
                        {
                            // This puts the element's bottom edge on the target's top edge. With a
                            // top of 80 and Height 30, Canvas.Top becomes 50. Height must hold a
                            // number for this to give a position.
                            item.SetValue(Canvas.TopProperty, coordinatesFE[0] - item.Height);
                        }
                        else if (item is System.Windows.Shapes.Path)
                        {
                            System.Windows.Shapes.Path path = item as System.Windows.Shapes.Path;
                            // At least one point is needed, since index 0 seeds the bounds.
                            Point[] figurePoints = path.GetSegment().Points.ToArray();
                            double minY = figurePoints[0].Y;
                            double maxY = figurePoints[0].Y;
                            double minX = figurePoints[0].X;
                            double maxX = figurePoints[0].X;

                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                if (figurePoints[i].Y < minY)
                                {
                                    minY = figurePoints[i].Y;
                                }

                                if (figurePoints[i].X < minX)
                                {
                                    minX = figurePoints[i].X;
                                }

                                if (figurePoints[i].X > maxX)
                                {
                                    maxX = figurePoints[i].X;
                                }

                                if (figurePoints[i].Y > maxY)
                                {
                                    maxY = figurePoints[i].Y;
                                }
                            }

                            // The difference is maxY minus the top edge. Canvas Y grows downwards,
                            // so maxY is the lowest point. With maxY 140 and a top of 80 it is 60,
                            // so every Y drops by 60 and the bottom lands on 80.
                            double difference = maxY - coordinatesFE[0];
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                // Only Y changes here; X values keep their positions.
                                figurePoints[i].Y = figurePoints[i].Y - difference;
                            }

                            // The shifted points become one closed figure in a new PathGeometry
                            // assigned to Data.
                            PolyLineSegment segment = new PolyLineSegment();
                            segment.Points = new PointCollection(figurePoints);

                            PathFigure figure = new PathFigure();
                            figure.IsClosed = true;
                            figure.StartPoint = figurePoints[0];
                            figure.Segments.Add(segment);

                            PathGeometry geometry = new PathGeometry();
                            geometry.Figures.Add(figure);

                            path.Data = geometry;
                        }
                        else if (item is System.Windows.Shapes.Polyline)
                        {
                            System.Windows.Shapes.Polyline poly = item as System.Windows.Shapes.Polyline;
                            // The vertices are copied into an array that outlives the clear below.
                            Point[] figurePoints = poly.Points.ToArray();
                            double minY = figurePoints[0].Y;
                            double maxY = figurePoints[0].Y;
                            double minX = figurePoints[0].X;
                            double maxX = figurePoints[0].X;

                            foreach (var point in poly.Points)
                            {
                                if (point.Y < minY)
                                {
                                    minY = point.Y;
                                }

                                if (point.X < minX)
                                {
                                    minX = point.X;
                                }

                                if (point.X > maxX)
                                {
                                    maxX = point.X;
                                }

                                if (point.Y > maxY)
                                {
                                    maxY = point.Y;
                                }
                            }

                            // The clear must come after the loop that reads poly.Points for the
                            // bounds.
                            poly.Points.Clear();

                            // The lowest vertex, the one with the largest Y, ends on the target's
                            // top edge, and every vertex moves by the same amount.
                            double difference = maxY - coordinatesFE[0];
                            for (int i = 0; i < figurePoints.Length; i++)
                            {
                                figurePoints[i].Y = figurePoints[i].Y - difference;
                                poly.Points.Add(figurePoints[i]);
                            }
                        }
                    }
                }
                // A single selected element is passed to dots.SetSource again after its vertical
                // move.
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }

        /// <summary>
        /// Выравнивание объектов по верхнему краю.
        /// </summary>
        private void AlignTop_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without an active tool or a selected element. The target is not
            // skipped, so it also gets the top position.
            if (selectedTool != null && selectedTool.Selection.Count >= 1)
            {
                FrameworkElement target = null;
                // Index 0, the target's top edge, is the only value read here.
                double[] coordinatesFE = FindAlignmentTarget(out target);

                List<FrameworkElement> FEQueue = new List<FrameworkElement>();
                foreach (var item in selectedTool.Selection)
                {
                    FEQueue.Add(item);
                }
                // The selection is recorded with the vertical label before the move loop.
                SelectedTool_AddHistoryAction(new HistoryItem() { FrameworkElementQueue = FEQueue, Remove = false, IsGroup = 0, Action = "Выравнивание по вертикали" });
                foreach (var item in selectedTool.Selection)
                {
                    if (item is Control || item is GroupBorder || item is ImageBorder || item is ButtonLinkBorder || item is System.Windows.Shapes.Ellipse || item is System.Windows.Shapes.Rectangle)
                    {
                        // This puts the element's top edge on the target's top edge; Canvas.Left
                        // stays unchanged.
                        item.SetValue(Canvas.TopProperty, coordinatesFE[0]);
                    }
                    else if (item is System.Windows.Shapes.Path)
                    {
                        System.Windows.Shapes.Path path = item as System.Windows.Shapes.Path;
                        // The point set must hold at least one point for the index-0 seed.
                        Point[] figurePoints = path.GetSegment().Points.ToArray();
                        double minY = figurePoints[0].Y;
                        double maxY = figurePoints[0].Y;
                        double minX = figurePoints[0].X;
                        double maxX = figurePoints[0].X;

                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            if (figurePoints[i].Y < minY)
                            {
                                minY = figurePoints[i].Y;
                            }

                            if (figurePoints[i].X < minX)
                            {
                                minX = figurePoints[i].X;
                            }

                            if (figurePoints[i].X > maxX)
                            {
                                maxX = figurePoints[i].X;
                            }

                            if (figurePoints[i].Y > maxY)
                            {
                                maxY = figurePoints[i].Y;
                            }
                        }

                        // The difference is minY minus the top edge. With minY 20 and a top of 80
                        // it is -60, so every Y grows by 60 and the topmost point lands on 80.
                        double difference = minY - coordinatesFE[0];
                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            figurePoints[i].Y = figurePoints[i].Y - difference;
                        }

                        // The path is rebuilt as one closed figure from the shifted points.
                        PolyLineSegment segment = new PolyLineSegment();
                        segment.Points = new PointCollection(figurePoints);

                        PathFigure figure = new PathFigure();
                        figure.IsClosed = true;
                        figure.StartPoint = figurePoints[0];
                        figure.Segments.Add(segment);

                        PathGeometry geometry = new PathGeometry();
                        geometry.Figures.Add(figure);

                        path.Data = geometry;
                    }
                    else if (item is System.Windows.Shapes.Polyline)
                    {
                        System.Windows.Shapes.Polyline poly = item as System.Windows.Shapes.Polyline;
                        // The copied vertex values remain available after the collection is
                        // cleared.
                        Point[] figurePoints = poly.Points.ToArray();
                        double minY = figurePoints[0].Y;
                        double maxY = figurePoints[0].Y;
                        double minX = figurePoints[0].X;
                        double maxX = figurePoints[0].X;

                        foreach (var point in poly.Points)
                        {
                            if (point.Y < minY)
                            {
                                minY = point.Y;
                            }

                            if (point.X < minX)
                            {
                                minX = point.X;
                            }

                            if (point.X > maxX)
                            {
                                maxX = point.X;
                            }

                            if (point.Y > maxY)
                            {
                                maxY = point.Y;
                            }
                        }

                        // The clear follows the bounds loop, which iterates poly.Points directly.
                        poly.Points.Clear();

                        // The topmost vertex, the one with the smallest Y, ends on the target's
                        // top edge.
                        double difference = minY - coordinatesFE[0];
                        for (int i = 0; i < figurePoints.Length; i++)
                        {
                            figurePoints[i].Y = figurePoints[i].Y - difference;
                            poly.Points.Add(figurePoints[i]);
                        }
                    }
                }
                // After the move, a lone selected element is passed to dots.SetSource again.
                if (selectedTool.Selection.Count == 1)
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
            }
        }

        #endregion

    }
}

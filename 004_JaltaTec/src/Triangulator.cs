using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Triangulates a simple polygon by ear clipping and returns indices into the input list.
/// </summary>
public static class Triangulator {

    /// <summary>
    /// Returns three indices per triangle, or an empty list if no ear is found within one full
    /// pass (an outline that is not a simple polygon). Fewer than three points are not handled.
    /// </summary>
    public static List<int> TriangulatePolygon(List<Vector3> polygon_points) {

        bool winding_order_inverted = false;
       
        
        // triangulation uses integer index positions in the array of points passed in
        List<int> triangls = new List<int>();

        // if the polygon is just a triangle there is nothing to do. return now and save some calculation!
        if (polygon_points.Count == 3) {
            triangls.Add(0);
            triangls.Add(1);
            triangls.Add(2);

            return triangls;
        }
        

        // setup a linked list between each polygon point so we can easily reference the "previous" and "next" point
        // in the points list

        List<PolygonVertex> vertex_list = new List<PolygonVertex>();
        
        // need to pre-populate the vertex array to they are available for reference in the linking step below
        for (int i=0; i<polygon_points.Count; i++) {
            vertex_list.Add(new PolygonVertex());
        }


        // linked list needs 3 things: its index, reference to the next index, and a reference to the previous index
        // all 3 are calculated here and set for each point

        Vector3  min_x_most = polygon_points[0];
        int      min_x_most_index = 0;

        for (int i=0; i<vertex_list.Count; i++) {
			
            vertex_list[i].index = i;
			
            // Wraps around, so the last point links to the first and the first to the last.
            int next_index = Clamp((i + 1), vertex_list.Count);
            int prev_index = Clamp((i - 1), vertex_list.Count);
			
            vertex_list[i].prevVertex = vertex_list[prev_index];
            vertex_list[i].prevVertex.index = prev_index;
			
            vertex_list[i].nextVertex = (vertex_list[next_index]);
            vertex_list[i].nextVertex.index = next_index;
			
            // find the min x-most point
            Vector3 point = (polygon_points[i]);
            // Leftmost point, with ties broken by the smaller y; it is always convex.
            if ( (point.x < min_x_most.x) || 
                ((point.x == min_x_most.x) && (point.y < min_x_most.y)) ) {
                min_x_most 			= point;
                min_x_most_index 	= i;
            }
        }
		
        PolygonVertex min_x_point = vertex_list[min_x_most_index];

        // polygon winding order must be known in order to know what side is the "inside" side
        // we use a math principle a clock wise polygon will always have a "positive area" value
        // the min x-most point is definitely a convex vertex, so it will be positive if the polygon
        // is clock wise, otherwise the polygon is counter clock wise

        min_x_point.IsInsidePolygon(polygon_points);

        // The sign of the area at a known convex vertex gives the winding, so reflex checks read
        // the right side.
        winding_order_inverted = (min_x_point.Winding > 0);


        // iterate all points and see if they are both in the polygon (IsInsidePolygon()) and if they
        // are reflex (or "concave", if the interior angle is greater than 180 degrees
 
        List<PolygonVertex> reflex_list = new List<PolygonVertex>();

        for (int i=0; i<vertex_list.Count; i++) {
            vertex_list[i].IsInsidePolygon(polygon_points);
            vertex_list[i].CheckReflex(winding_order_inverted);
            if (vertex_list[i].Reflex) {
                reflex_list.Add(vertex_list[i]);
            }
        }


        // after all ear tips are found, iterate the verteces and remove any that are ear tips. as we remove
        // an ear tip, we need check if the previous and next verteces become ear tips
 
        for (int i=0; i<vertex_list.Count; i++) {
            vertex_list[i].CheckIfEarTip(polygon_points, reflex_list);
        }

        // Counts non-ear vertices in a row; once it passes the number left, a full pass found no
        // ear and the result is empty.
        int failsafe = 0;
        int num_vertices_remaining = vertex_list.Count;
        PolygonVertex v = vertex_list[0];

        while (num_vertices_remaining > 3) {

            PolygonVertex prevVertex = v.prevVertex;
            PolygonVertex nextVertex = v.nextVertex;

            if (v.IsEarTip) {
                triangls.Add(prevVertex.index);
                triangls.Add(v.index);
                triangls.Add(nextVertex.index);

                // Takes the ear out of the linked ring; the indices stay those of the input list.
                prevVertex.nextVertex = nextVertex;
                nextVertex.prevVertex = prevVertex;

                // The neighbours now turn through each other: whether they are reflex or ear tips is checked again.
                foreach (PolygonVertex neighbour in new[] { prevVertex, nextVertex }) {
                    neighbour.IsInsidePolygon(polygon_points);
                    neighbour.CheckReflex(winding_order_inverted);
                    if (!neighbour.Reflex) reflex_list.Remove(neighbour);
                    neighbour.CheckIfEarTip(polygon_points, reflex_list);
                }

                num_vertices_remaining--;
                failsafe = 0;
            }
            else {
				
                failsafe += 1;
                if (failsafe > num_vertices_remaining) {
                    return new List<int>();
                }
            }
            v = v.nextVertex;
        }
		
        // The last three vertices form the final triangle.
        triangls.Add(v.prevVertex.index);
        triangls.Add(v.index);
        triangls.Add(v.nextVertex.index);
		
        return triangls;
    }	


    private static int Clamp(int n, int m) {
        // Modulo that stays non-negative, e.g. Clamp(-1, 5) is 4 and Clamp(5, 5) is 0.
        return (((n %= m) < 0) ? n + m : n);
    }
}

/* Stand-in for the native concaveman library (not in the code base): not the real thing. The one
 * entry point SyroVel calls, written from its caller: starting from the given hull (indices into
 * the points, in order), each edge a-b longer than lengthThreshold is dug towards the unused point
 * p nearest to it when len(a-b) >= concavity * min(|p-a|, |p-b|) and the new edges cross no hull
 * edge. The hull points go to out_hull as x,y pairs; their count is returned. */
#include <math.h>
#include <stdlib.h>
#include <string.h>

static double cross(const double *o, const double *a, const double *b)
{
    return (a[0] - o[0]) * (b[1] - o[1]) - (a[1] - o[1]) * (b[0] - o[0]);
}

static double seg_dist(const double *p, const double *a, const double *b)
{
    double dx = b[0] - a[0], dy = b[1] - a[1], l = dx * dx + dy * dy, t = 0;
    if (l > 0) t = ((p[0] - a[0]) * dx + (p[1] - a[1]) * dy) / l;
    t = t < 0 ? 0 : (t > 1 ? 1 : t);
    return hypot(p[0] - a[0] - t * dx, p[1] - a[1] - t * dy);
}

static int crosses(const double *pts, const int *hull, int n, int skip, int p, int q)
{
    for (int i = 0; i < n; i++) {
        int c = hull[i], d = hull[(i + 1) % n];
        if (i == skip || c == p || c == q || d == p || d == q) continue;
        const double *P = pts + 2 * p, *Q = pts + 2 * q, *C = pts + 2 * c, *D = pts + 2 * d;
        if (cross(P, Q, C) * cross(P, Q, D) < 0 && cross(C, D, P) * cross(C, D, Q) < 0) return 1;
    }
    return 0;
}

int pyconcaveman2d(double *points, int num_points, int *hull_in, int num_hull, double concavity,
                   double lengthThreshold, double *out_hull)
{
    int *hull = malloc(sizeof(int) * (num_points + 1)), n = num_hull;
    char *used = calloc(num_points, 1);
    memcpy(hull, hull_in, sizeof(int) * num_hull);
    for (int i = 0; i < n; i++) used[hull[i]] = 1;
    for (int i = 0; i < n && n < num_points; i++) {
        int a = hull[i], b = hull[(i + 1) % n], best = -1;
        const double *A = points + 2 * a, *B = points + 2 * b;
        double len = hypot(B[0] - A[0], B[1] - A[1]), bestDist = INFINITY;
        if (len <= lengthThreshold) continue;
        for (int p = 0; p < num_points; p++) {
            if (used[p]) continue;
            double d = seg_dist(points + 2 * p, A, B);
            if (d < bestDist) { bestDist = d; best = p; }
        }
        if (best < 0) break;
        const double *P = points + 2 * best;
        double near = fmin(hypot(P[0] - A[0], P[1] - A[1]), hypot(P[0] - B[0], P[1] - B[1]));
        if (len < concavity * near || crosses(points, hull, n, i, a, best) || crosses(points, hull, n, i, best, b)) continue;
        memmove(hull + i + 2, hull + i + 1, sizeof(int) * (n - i - 1));
        hull[i + 1] = best;
        used[best] = 1;
        n++;
        i--;
    }
    for (int i = 0; i < n; i++) { out_hull[2 * i] = points[2 * hull[i]]; out_hull[2 * i + 1] = points[2 * hull[i] + 1]; }
    free(hull);
    free(used);
    return n;
}

/*
 * Stand-in for eWARP4.dll, the warp chip maker's native grid check, which can't be had.
 * gridcheck_Type1 marks each node of a warp grid: 0 when the node lies on the output image (with a
 * margin of one pixel on every side) and the cell that it spans is not folded, 1 otherwise.
 * GridLimitter reads the marks from pS.
 */
#include <stddef.h>

typedef struct {
    int x;          /* columns */
    int y;          /* rows */
    float **ppVals; /* ppVals[column][row] */
} MATRIX2D;

/* Cross product of the node's right and down edges; image y grows downward, so an unfolded
 * cell gives a positive value. */
static float turn(const MATRIX2D *pX, const MATRIX2D *pY, int h0, int v0, int h1, int v1, int h2, int v2)
{
    float ax = pX->ppVals[h1][v1] - pX->ppVals[h0][v0], ay = pY->ppVals[h1][v1] - pY->ppVals[h0][v0];
    float bx = pX->ppVals[h2][v2] - pX->ppVals[h0][v0], by = pY->ppVals[h2][v2] - pY->ppVals[h0][v0];
    return ax * by - ay * bx;
}

int gridcheck_Type1(const float *params, int win, int hin, int wout, int hout,
                    const MATRIX2D *pX, const MATRIX2D *pY,
                    MATRIX2D *pU, MATRIX2D *pV, MATRIX2D *pS)
{
    (void)params; (void)win; (void)hin; (void)pU; (void)pV;
    if (pX == NULL || pY == NULL || pS == NULL) return -1;
    int w = pX->x, h = pX->y;
    for (int i = 0; i < w; i++) {
        for (int j = 0; j < h; j++) {
            float x = pX->ppVals[i][j], y = pY->ppVals[i][j];
            /* on the image with the one-pixel margin that Screen's own in-screen test allows */
            int bad = x < -1 || y < -1 || x >= wout + 1 || y >= hout + 1;
            /* the cell that this node spans; the last column and row use the one before them */
            int i0 = i < w - 1 ? i : i - 1, j0 = j < h - 1 ? j : j - 1;
            if (i0 >= 0 && j0 >= 0 &&
                (turn(pX, pY, i0, j0, i0 + 1, j0, i0, j0 + 1) <= 0 ||
                 turn(pX, pY, i0 + 1, j0 + 1, i0, j0 + 1, i0 + 1, j0) <= 0))
                bad = 1;
            pS->ppVals[i][j] = bad ? 1.0f : 0.0f;
        }
    }
    return 0;
}

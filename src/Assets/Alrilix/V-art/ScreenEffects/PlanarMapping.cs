/*
 * When Space is pressed, copies the rendered screen into a texture and maps it onto the chosen
 * mesh, so the mesh shows the image as this camera saw it. Each vertex's UV becomes its viewport
 * position under this camera.
 */
using System.Collections;
using UnityEngine;

namespace alrilix {
public class PlanarMapping : MonoBehaviour {
    [SerializeField] private GameObject meshGO;
    private MeshFilter mf;
    private Camera thisCamera;
    private Mesh mesh;
    private MeshRenderer mr;
    [SerializeField] private Texture2D screenTexture;
    // Start is called before the first frame update
    void Start () {
        screenTexture = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
        thisCamera = GetComponent<Camera> ();
        mf = meshGO.GetComponent<MeshFilter> ();
        mr = meshGO.GetComponent<MeshRenderer> ();
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown (KeyCode.Space)) {
            StartCoroutine (CaptureFromCamera ());
        }
    }
    IEnumerator CaptureFromCamera () {
        // The pixels are read only after the frame has finished rendering.
        yield return new WaitForEndOfFrame ();
        screenTexture.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
        screenTexture.Apply ();
        mesh = mf.mesh;
        var uvs = mesh.uv;
        var vs = mesh.vertices;
        for (var i = 0; i < uvs.Length; i++) {

            var wPos = meshGO.transform.TransformPoint (vs[i]);
            var vPos = thisCamera.WorldToViewportPoint (wPos);
            // Viewport x and y run from 0 to 1 across the screen, matching the captured texture;
            // the Vector2 conversion drops depth.
            uvs[i] = vPos;
        }
        mesh.uv = uvs;
        mr.material.mainTexture = screenTexture;
    }
}
}

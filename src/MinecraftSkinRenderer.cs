/*
 * Builds a WPF 3D player model from a skin image and optional cape and elytra images. It returns
 * the assembled model together with the rotation and translation objects a caller changes to pose
 * it. LoadModel loads each image, enlarges it 16 times and wraps it in a nearest-neighbor brush.
 * It then builds a textured box per body part, an enlarged black outline box per part, and
 * separate cape and elytra meshes. Parts share transform objects, so head, arms, cape and wings
 * follow the body, and every part follows the root yaw. The skin size fields must be set before
 * any part is built, because CreatePartWrapped reads them to normalize texture coordinates.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace McSkin3D
{
	public class MinecraftSkinRenderer
	{
		/// <summary>
		/// Pixel size of the loaded skin, or 64 by 64 when none loads. A height of exactly 64
		/// selects the modern layout; any other height, such as 32, selects the legacy layout.
		/// </summary>
		private double _skinW, _skinH;

		/// <summary>
		/// Missing or unreadable skin and cape files give transparent materials, and a missing
		/// elytra file gives plain gray, so a model is still built. Each call overwrites the skin
		/// size fields and creates new transforms.
		/// </summary>
		public SkinModel LoadModel(string skinPath, string capePath, string elytraPath)
		{
			// 1. Load & Prepare Textures
			BitmapSource rawSkin = LoadBitmapRaw(File.Exists(skinPath) ? skinPath : null);

			// Determine Skin Dimensions
			_skinW = rawSkin?.PixelWidth ?? 64;
			_skinH = rawSkin?.PixelHeight ?? 64;

			// The body copy has alpha forced to 255, so transparent skin pixels show their stored
			// color on the inner boxes. The overlay copy keeps alpha, so its clear areas reveal
			// the body beneath.
			DiffuseMaterial matBody = new DiffuseMaterial(MakeBrush(UpscaleTexture(rawSkin, 16, true)));
			DiffuseMaterial matOverlay = new DiffuseMaterial(MakeBrush(UpscaleTexture(rawSkin, 16, false)));

			DiffuseMaterial matCape = new DiffuseMaterial(MakeBrush(UpscaleTexture(File.Exists(capePath) ? LoadBitmapRaw(capePath) : null, 16, false)));

			BitmapSource rawElytra = File.Exists(elytraPath) ? LoadBitmapRaw(elytraPath) : null;
			DiffuseMaterial matElytra = rawElytra != null
				? new DiffuseMaterial(MakeBrush(UpscaleTexture(rawElytra, 16, false)))
				: new DiffuseMaterial(new SolidColorBrush(Colors.Gray));
			// 2. Transforms

			// --- Root Yaw ---
			AxisAngleRotation3D rotBodyYaw = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
			// Legs link to this group directly and all other parts reach it through tBody, so
			// setting BodyYaw turns the whole figure about the vertical axis through the origin.
			Transform3DGroup tBodyYaw = new Transform3DGroup();
			tBodyYaw.Children.Add(new RotateTransform3D(rotBodyYaw));

			// --- Body ---
			AxisAngleRotation3D rotBodySwing = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
			AxisAngleRotation3D rotBodyBend = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
			TranslateTransform3D transBodySneak = new TranslateTransform3D(0, 0, 0);

			// Transform3DGroup applies children in order: swing and bend about height 12, then the
			// sneak offset, then root yaw. Adding tBody last in another group makes that part
			// apply its own rotation first and then follow the body.
			Transform3DGroup tBody = new Transform3DGroup();
			tBody.Children.Add(new RotateTransform3D(rotBodySwing, 0, 12, 0));
			tBody.Children.Add(new RotateTransform3D(rotBodyBend, 0, 12, 0));
			tBody.Children.Add(transBodySneak);
			tBody.Children.Add(tBodyYaw); // Link Root

			// --- Head ---
			AxisAngleRotation3D rotHeadPitch = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
			AxisAngleRotation3D rotHeadYaw = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
			// Pitch then yaw about the neck point (0,24,0), the bottom face of a head box centered
			// at 28 with height 8.
			Transform3DGroup tHead = new Transform3DGroup();
			tHead.Children.Add(new RotateTransform3D(rotHeadPitch, 0, 24, 0));
			tHead.Children.Add(new RotateTransform3D(rotHeadYaw, 0, 24, 0));
			tHead.Children.Add(tBody); // Link Body

			// --- Arms ---
			AxisAngleRotation3D rotRArmPitch = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
			AxisAngleRotation3D rotRArmRoll = new AxisAngleRotation3D(new Vector3D(0, 0, 1), 0);
			// Arm rotations pivot at the shoulder (±4,22,0). The fixed 3-degree Z rotation is
			// applied after the animated roll and pitch, with the opposite sign for the left arm.
			Transform3DGroup tRArm = new Transform3DGroup();
			tRArm.Children.Add(new RotateTransform3D(rotRArmRoll, 4, 22, 0));
			tRArm.Children.Add(new RotateTransform3D(rotRArmPitch, 4, 22, 0));
			// Z +3 (Rest pose)
			tRArm.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), 3), 4, 22, 0));

			// --- Body Hierarchy (Sneak/Swing) ---
			tRArm.Children.Add(tBody);

			AxisAngleRotation3D rotLArmPitch = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
			AxisAngleRotation3D rotLArmRoll = new AxisAngleRotation3D(new Vector3D(0, 0, 1), 0);
			Transform3DGroup tLArm = new Transform3DGroup();
			tLArm.Children.Add(new RotateTransform3D(rotLArmRoll, -4, 22, 0));
			tLArm.Children.Add(new RotateTransform3D(rotLArmPitch, -4, 22, 0));
			// Z -3 (Rest pose)
			tLArm.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -3), -4, 22, 0));

			// --- Body Hierarchy (Sneak/Swing) ---
			tLArm.Children.Add(tBody);

			// --- MODEL GENERATION: Z-FIGHTING LAYERING ---
			var skinGroup = new Model3DGroup();
			var overlayGroup = new Model3DGroup();
			// Outline boxes are returned as OutlineGroup but not added to Visual, so showing them
			// is left to the caller.
			var outlineGroup = new Model3DGroup();

			// Inner (Body, Arms, Legs): -0.005px (Protects Skin, Fixes Z-fight)
			double innerDil = -0.005;
			// Outer (Armor, Outline): 0.6px (Hugs Skin, Hides Gap, No Halo)
			double outerDil = 0.6;

			// --- Body Group ---
			skinGroup.Children.Add(CreatePartWrapped(matBody, tBody, 0, 18, 0, 8, 12, 4, 16, 16, innerDil));
			// Dilation is added on each side. innerDil shrinks the 8x12x4 body to 7.99x11.99x3.99,
			// and outerDil grows the outline to 9.2x13.2x5.2.
			outlineGroup.Children.Add(CreateOutlineWrapped(tBody, 0, 18, 0, 8, 12, 4, outerDil));
			// Only 64-tall skins carry a second layer for body, arms and legs. With 0.25 dilation
			// the body overlay is 8.5x12.5x4.5.
			if (_skinH == 64) overlayGroup.Children.Add(CreatePartWrapped(matOverlay, tBody, 0, 18, 0, 8, 12, 4, 16, 32, 0.25));

			// --- Head Group ---
			skinGroup.Children.Add(CreatePartWrapped(matBody, tHead, 0, 28, 0, 8, 8, 8, 0, 0, innerDil));
			outlineGroup.Children.Add(CreateOutlineWrapped(tHead, 0, 28, 0, 8, 8, 8, outerDil));
			// The head overlay region at (32,0) exists in both layouts, so it is always added, and
			// 0.5 dilation makes it a 9-unit cube.
			overlayGroup.Children.Add(CreatePartWrapped(matOverlay, tHead, 0, 28, 0, 8, 8, 8, 32, 0, 0.5));

			// --- Right Arm ---
			skinGroup.Children.Add(CreatePartWrapped(matBody, tRArm, 6, 18, 0, 4, 12, 4, 40, 16, innerDil));
			outlineGroup.Children.Add(CreateOutlineWrapped(tRArm, 6, 18, 0, 4, 12, 4, outerDil));
			if (_skinH == 64) overlayGroup.Children.Add(CreatePartWrapped(matOverlay, tRArm, 6, 18, 0, 4, 12, 4, 40, 32, 0.25));

			// --- Left Arm ---
			int lArmU = (_skinH == 64) ? 32 : 40;
			int lArmV = (_skinH == 64) ? 48 : 16;
			bool mirrorLeftLimbs = (_skinH != 64); // Only mirror for legacy 64x32

			skinGroup.Children.Add(CreatePartWrapped(matBody, tLArm, -6, 18, 0, 4, 12, 4, lArmU, lArmV, innerDil, mirrorLeftLimbs));
			outlineGroup.Children.Add(CreateOutlineWrapped(tLArm, -6, 18, 0, 4, 12, 4, outerDil));
			if (_skinH == 64) overlayGroup.Children.Add(CreatePartWrapped(matOverlay, tLArm, -6, 18, 0, 4, 12, 4, 48, 48, 0.25));

			// --- Legs (Linked to root yaw) ---
			double legY = 5.995;
			// Legs use tBodyYaw only, so swing, bend and sneak leave them in place. Centered at
			// 5.995 with height 11.99 after innerDil, each leg spans y from 0 to 11.99.
			double legDilH = 0.005; // Extra wide dilation for legs
			double legOutlineY = 5.995;

			// Right Leg
			skinGroup.Children.Add(CreatePartWrapped(matBody, tBodyYaw, 2 + legDilH, legY, 0, 4, 12, 4, 0, 16, innerDil));
			outlineGroup.Children.Add(CreateOutlineWrapped(tBodyYaw, 2 + legDilH, legOutlineY, 0, 4, 12, 4, outerDil));
			skinGroup.Children.Add(CreatePartWrapped(matBody, tBodyYaw, 2 + legDilH, legOutlineY, 0, 4, 12, 4, 0, 16, innerDil));

			// Left Leg
			int lLegU = (_skinH == 64) ? 16 : 0;
			// Same rule as the left arm: its own region at (16,48) on 64-tall skins, otherwise the
			// right leg region at (0,16), mirrored.
			int lLegV = (_skinH == 64) ? 48 : 16;
			skinGroup.Children.Add(CreatePartWrapped(matBody, tBodyYaw, -2 - legDilH, legY, 0, 4, 12, 4, lLegU, lLegV, innerDil, mirrorLeftLimbs));
			outlineGroup.Children.Add(CreateOutlineWrapped(tBodyYaw, -2 - legDilH, legOutlineY, 0, 4, 12, 4, outerDil));

			if (_skinH == 64)
			{
				overlayGroup.Children.Add(CreatePartWrapped(matOverlay, tBodyYaw, 2 + legDilH, legY, 0, 4, 12, 4, 0, 32, 0.25));
				overlayGroup.Children.Add(CreatePartWrapped(matOverlay, tBodyYaw, -2 - legDilH, legY, 0, 4, 12, 4, 0, 48, 0.25));
			}

			// --- Cape (Parented to Body) ---
			var capeGroup = new Model3DGroup();
			var rotCape = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
			// The box is 10 wide, 16 tall and 1 deep, with its top edge at y=0. Because rotCape is
			// applied first, it swings about that edge, which the translation then places at
			// height 24, centered at z=-2.1.
			var capeMesh = CreateCapeMesh(10, 16, 1);
			var capeModel = new GeometryModel3D(capeMesh, matCape);

			Transform3DGroup capeTrans = new Transform3DGroup();
			capeTrans.Children.Add(new RotateTransform3D(rotCape));
			capeTrans.Children.Add(new TranslateTransform3D(0, 24, -2.1));
			capeTrans.Children.Add(tBody); // Link Body

			capeModel.Transform = capeTrans;
			capeGroup.Children.Add(capeModel);

			// --- Elytra (Parented to Body) ---
			var elytraRootGroup = new Model3DGroup();
			var elytraL = CreateElytraWing(matElytra, false);
			Transform3DGroup tElytraL = new Transform3DGroup();
			// Each wing tilts 10 degrees about Z, in opposite directions for the two wings, and 10
			// degrees about X. Both rotations pivot at (0,24,-3), the top of the wing's outer
			// face.
			tElytraL.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), -10), 0, 24, -3));
			tElytraL.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), 10), 0, 24, -3));
			tElytraL.Children.Add(tBody); // Link Body
			elytraL.Transform = tElytraL;

			var elytraR = CreateElytraWing(matElytra, true);
			Transform3DGroup tElytraR = new Transform3DGroup();
			tElytraR.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), 10), 0, 24, -3));
			tElytraR.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), 10), 0, 24, -3));
			tElytraR.Children.Add(tBody); // Link Body
			elytraR.Transform = tElytraR;

			elytraRootGroup.Children.Add(elytraL);
			elytraRootGroup.Children.Add(elytraR);

			// --- Final Assembly ---
			var visual = new Model3DGroup();
			// WPF draws child models in order without depth-sorting transparency, so the overlay
			// is added last and its partly transparent pixels blend over parts already drawn.
			visual.Children.Add(skinGroup);
			visual.Children.Add(capeGroup);
			visual.Children.Add(elytraRootGroup);
			visual.Children.Add(overlayGroup); // Outer Layer

			// Callers pose the model by setting Angle on the returned rotations and offsets on
			// SneakTranslate. The fixed rest-pose rotations are not exposed.
			return new SkinModel
			{
				Visual = visual,
				CapeGroup = capeGroup,
				ElytraGroup = elytraRootGroup,
				HeadYaw = rotHeadYaw,
				HeadPitch = rotHeadPitch,
				BodyYaw = rotBodyYaw,
				CapeRotate = rotCape,
				RightArmRotate = rotRArmPitch,
				RightArmRotateZ = rotRArmRoll,
				BodySwingRotate = rotBodySwing,
				LeftArmRotate = rotLArmPitch,
				LeftArmRotateZ = rotLArmRoll,
				SneakTranslate = transBodySneak,
				BodyBend = rotBodyBend,
				OutlineGroup = outlineGroup
			};
		}

		// --- Wrapper that applies the part transform ---
		private GeometryModel3D CreatePartWrapped(Material mat, Transform3D trans, double x, double y, double z, double w, double h, double d, int u, int v, double dil, bool mirror = false)
		{
			// Uses the current skin size as the texture size and attaches a shared transform, so
			// every part given the same group moves with it.
			var part = CreatePart(mat, x, y, z, w, h, d, u, v, _skinW, _skinH, dil, mirror);
			part.Transform = trans;
			return part;
		}

		/// <summary>
		/// Builds a 10x20x1 slab spanning y 4 to 24 and z -3 to -2, on the negative X side when
		/// isLeft is true and the positive side otherwise. UVs use a fixed 64x32 layout from
		/// (22,0), and isLeft doubles as the mirror flag.
		/// </summary>
		private GeometryModel3D CreateElytraWing(Material mat, bool isLeft)
		{
			var mesh = new MeshGeometry3D();

			// Dimensions (Java)
			double w = 10, h = 20, d = 1;

			// Root position (On back of torso)
			double rootX = isLeft ? -w : 0;
			double rootX2 = isLeft ? 0 : w;

			// Outer Points
			var p1 = new Point3D(rootX, 4, -2 - d);
			var p2 = new Point3D(rootX2, 4, -2 - d);
			var p3 = new Point3D(rootX2, 24, -2 - d);
			var p4 = new Point3D(rootX, 24, -2 - d);

			// Inner Points (against the back)
			var p5 = new Point3D(rootX, 4, -2);
			var p6 = new Point3D(rootX2, 4, -2);
			var p7 = new Point3D(rootX2, 24, -2);
			var p8 = new Point3D(rootX, 24, -2);

			double tw = 64, th = 32; // Texture size
			double u = 22, v = 0; // Base UV

			// ADD TRIANGLES (isLeft mirrors the UVs)

			// Upper Edge
			AddFace(mesh, p4, p3, p7, p8, u + 4, v, 2, 1, tw, th, isLeft);
			// Lower Edge
			AddFace(mesh, p2, p1, p5, p6, u + 4, v, 2, 1, tw, th, isLeft);

			// Outer Side
			AddFace(mesh, p2, p6, p7, p3, u, v, w, h, tw, th, isLeft);
			// Inner Side
			AddFace(mesh, p6, p5, p8, p7, u, v, w, h, tw, th, isLeft);

			// Thin Sides
			AddFace(mesh, p5, p1, p4, p8, u, v, d, h, tw, th, isLeft);
			AddFace(mesh, p1, p2, p3, p4, u, v, d, h, tw, th, isLeft);

			return new GeometryModel3D(mesh, mat);
		}

		// --- GEOMETRY GENERATOR ---
		// Returns GeometryModel3D and accepts UV coordinates
		private GeometryModel3D CreatePart(Material mat, double x, double y, double z, double w, double h, double d, int u, int v, double texW, double texH, double dilation, bool mirror = false)
		{
			// Builds a box centered at (x,y,z) with the standard skin unwrap, where (u,v) is the
			// region's top-left corner in skin pixels. Top is at (u+d,v), bottom at (u+d+w,v), and
			// the sides at (u,v+d) and (u+d+w,v+d). Front is at (u+d,v+d) and back at
			// (u+2d+w,v+d). For the head (u=v=0, size 8), the front is the 8x8 square at (8,8) and
			// the back the one at (24,8). Dilation changes only geometry, never the texture
			// region.
			var mesh = new MeshGeometry3D();

			// Dimensions & Center
			double dx = w + dilation * 2;
			double dy = h + dilation * 2;
			double dz = d + dilation * 2;
			double hw = dx / 2, hh = dy / 2, hd = dz / 2;

			// Points (Front-Top-Left, Front-Top-Right, Front-Bot-Right, Front-Bot-Left, etc)
			// Z Depth: + is Front, - is Back
			var p1 = new Point3D(x - hw, y - hh, z + hd); // FL
			var p2 = new Point3D(x + hw, y - hh, z + hd); // FR
			var p3 = new Point3D(x + hw, y + hh, z + hd); // TR
			var p4 = new Point3D(x - hw, y + hh, z + hd); // TL
			var p5 = new Point3D(x - hw, y - hh, z - hd); // BL
			var p6 = new Point3D(x + hw, y - hh, z - hd); // BR
			var p7 = new Point3D(x + hw, y + hh, z - hd); // BR
			var p8 = new Point3D(x - hw, y + hh, z - hd); // BL

			// ADD TRIANGLES
			// --- Triangle Order (Counter-Clockwise) + Mirroring ---

			// Top
			AddFace(mesh, p4, p3, p7, p8, u + d, v, w, d, texW, texH, mirror);
			// Bottom
			AddFace(mesh, p2, p1, p5, p6, u + d + w, v, w, d, texW, texH, mirror);
			// Right
			AddFace(mesh, p2, p6, p7, p3, u, v + d, d, h, texW, texH, mirror);
			// Front
			AddFace(mesh, p1, p2, p3, p4, u + d, v + d, w, h, texW, texH, mirror);
			// Left
			AddFace(mesh, p5, p1, p4, p8, u + d + w, v + d, d, h, texW, texH, mirror);
			// Back
			AddFace(mesh, p6, p5, p8, p7, u + d + w + d, v + d, w, h, texW, texH, mirror);

			return new GeometryModel3D(mesh, mat);
		}

		/// <summary>
		/// UVs assume a 64x32 cape image whatever its real size: front 10x16 at (1,1), back at
		/// (12,1), with 1-pixel edges around them.
		/// </summary>
		private MeshGeometry3D CreateCapeMesh(double w, double h, double d)
		{
			var mesh = new MeshGeometry3D();
			double hw = w / 2;
			double hd = d / 2;

			// Define 8 corners
			var p1 = new Point3D(-hw, -h, hd);   // Bot-Left-Front
			var p2 = new Point3D(hw, -h, hd);   // Bot-Right-Front
			var p3 = new Point3D(hw, 0, hd);   // Top-Right-Front
			var p4 = new Point3D(-hw, 0, hd);   // Top-Left-Front

			var p5 = new Point3D(-hw, -h, -hd);   // Bot-Left-Back
			var p6 = new Point3D(hw, -h, -hd);   // Bot-Right-Back
			var p7 = new Point3D(hw, 0, -hd);   // Top-Right-Back
			var p8 = new Point3D(-hw, 0, -hd);   // Top-Left-Back

			// Cape Texture mapping (64x32 assumption based on Minecraft)
			// Top
			AddFace(mesh, p4, p3, p7, p8, 1, 0, 10, 1, 64, 32, false);
			// Bottom
			AddFace(mesh, p2, p1, p5, p6, 11, 0, 10, 1, 64, 32, false);
			// Right Side
			AddFace(mesh, p2, p6, p7, p3, 0, 1, 1, 16, 64, 32, false);
			// Back
			AddFace(mesh, p6, p5, p8, p7, 12, 1, 10, 16, 64, 32, false);
			// Left Side
			AddFace(mesh, p5, p1, p4, p8, 11, 1, 1, 16, 64, 32, false);
			// Front
			AddFace(mesh, p1, p2, p3, p4, 1, 1, 10, 16, 64, 32, false);

			return mesh;
		}

		// --- Helper to add 2 triangles with TEXTURE COORDS ---
		private void AddFace(MeshGeometry3D mesh, Point3D p0, Point3D p1, Point3D p2, Point3D p3,
							 double u, double v, double uw, double vh, double tw, double th, bool mirror)
		{
			// Each quad gets four new vertices, so faces never share vertices and each keeps its
			// own texture coordinates along box edges. The start index is read before adding so
			// the triangles address these four.
			int i = mesh.Positions.Count;
			mesh.Positions.Add(p0);
			mesh.Positions.Add(p1);
			mesh.Positions.Add(p2);
			mesh.Positions.Add(p3);

			// Texture Coords Logic
			// To Mirror: Swap U coordinates horizontally

			double u1 = u / tw;
			// Coordinates are normalized by the texture size in source pixels. Upscaling keeps
			// proportions, so they still hit the same texels. For the head front, u=8, uw=8 and
			// tw=64 give u1=0.125 and u2=0.25.
			double u2 = (u + uw) / tw;
			double v1 = v / th;
			double v2 = (v + vh) / th;

			// p0 and p1 take the lower row v2 and p2 and p3 the upper row v1, because image V
			// grows downward. Mirroring only exchanges u1 and u2, flipping the face left to right.
			if (mirror)
			{
				// Reverse Horizontal: p0(u2), p1(u1), p2(u1), p3(u2)
				mesh.TextureCoordinates.Add(new System.Windows.Point(u2, v2));
				mesh.TextureCoordinates.Add(new System.Windows.Point(u1, v2));
				mesh.TextureCoordinates.Add(new System.Windows.Point(u1, v1));
				mesh.TextureCoordinates.Add(new System.Windows.Point(u2, v1));
			}
			else
			{
				// Standard: p0(u1), p1(u2), p2(u2), p3(u1)
				mesh.TextureCoordinates.Add(new System.Windows.Point(u1, v2));
				mesh.TextureCoordinates.Add(new System.Windows.Point(u2, v2));
				mesh.TextureCoordinates.Add(new System.Windows.Point(u2, v1));
				mesh.TextureCoordinates.Add(new System.Windows.Point(u1, v1));
			}

			// Triangles (0,1,2) and (2,3,0) share the diagonal p0-p2. WPF treats counter-clockwise
			// winding as the front face, which is where Material is drawn.
			mesh.TriangleIndices.Add(i);
			mesh.TriangleIndices.Add(i + 1);
			mesh.TriangleIndices.Add(i + 2);
			mesh.TriangleIndices.Add(i + 2);
			mesh.TriangleIndices.Add(i + 3);
			mesh.TriangleIndices.Add(i);
		}

		private Brush MakeBrush(BitmapSource bmp)
		{
			// A null bitmap gives a transparent brush, so that part is invisible. Nearest-neighbor
			// scaling keeps skin pixels as hard-edged squares.
			if (bmp == null) return new SolidColorBrush(Colors.Transparent);
			var brush = new ImageBrush(bmp)
			{
				ViewportUnits = BrushMappingMode.Absolute,
				TileMode = TileMode.Tile
			};
			RenderOptions.SetBitmapScalingMode(brush, BitmapScalingMode.NearestNeighbor);
			return brush;
		}

		// --- TEXTURE PROCESSOR ---
		private WriteableBitmap UpscaleTexture(BitmapSource source, int scale, bool forceOpaque)
		{
			// Enlarges by an integer factor by repeating pixels. Formats other than Bgra32 and
			// Pbgra32 are converted to Bgra32 first, so each pixel is four bytes in B, G, R, A
			// order.
			if (source == null) return null;

			// 1. Read Source Bytes (Force BGRA32)
			if (source.Format != PixelFormats.Bgra32 && source.Format != PixelFormats.Pbgra32)
				source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);

			int srcW = source.PixelWidth;
			int srcH = source.PixelHeight;
			// Rows are packed at 4 bytes per pixel. A 64x64 skin at scale 16 becomes 1024x1024, a
			// 4,194,304-byte destination buffer.
			int srcStride = srcW * 4;
			byte[] srcPixels = new byte[srcH * srcStride];
			source.CopyPixels(srcPixels, srcStride, 0);

			// 2. Prepare Dest
			int dstW = srcW * scale;
			int dstH = srcH * scale;
			var dst = new WriteableBitmap(dstW, dstH, 96, 96, PixelFormats.Bgra32, null);

			int dstStride = dstW * 4;
			byte[] dstPixels = new byte[dstH * dstStride];

			// 3. Manual Nearest Neighbor Scale
			for (int y = 0; y < dstH; y++)
			{
				for (int x = 0; x < dstW; x++)
				{
					// Map Dest(x,y) -> Source(srcX, srcY)
					int srcX = x / scale;
					// Integer division maps each scale x scale block to one source pixel; with
					// scale 16, destination x 37 reads source x 2.
					int srcY = y / scale;

					int srcIdx = (srcY * srcStride) + (srcX * 4);
					int dstIdx = (y * dstStride) + (x * 4);

					// If forcing opaque for body (to avoid halo), ignore source alpha
					byte a = srcPixels[srcIdx + 3];
					if (forceOpaque) a = 255;

					dstPixels[dstIdx + 0] = srcPixels[srcIdx + 0]; // B
					dstPixels[dstIdx + 1] = srcPixels[srcIdx + 1]; // G
					dstPixels[dstIdx + 2] = srcPixels[srcIdx + 2]; // R
					dstPixels[dstIdx + 3] = a;                     // A
				}
			}

			dst.WritePixels(new Int32Rect(0, 0, dstW, dstH), dstPixels, dstStride, 0);
			// Freezing makes the bitmap read-only and usable across threads.
			dst.Freeze();
			return dst;
		}
		// --- OUTLINE GENERATOR (VISIBLE BLACK BORDER) ---
		// 1. Uses Solid Black
		// 2. Uses Inverted Normals (Inside-Out) so it only shows as a border
		// 3. Dilation enlarges the box to cover the gap in plates/edges
		private GeometryModel3D CreateOutlineWrapped(Transform3D trans, double x, double y, double z, double w, double h, double d, double dilation)
		{
			// Builds an enlarged black box with reversed winding. Without a BackMaterial, WPF
			// culls the faces turned toward the viewer and draws the far inner faces. Because the
			// box is larger than the part, those faces show only around the part's silhouette.
			var mesh = new MeshGeometry3D();

			// Bigger box to cover angles and gaps
			double dx = w + dilation * 2;
			double dy = h + dilation * 2;
			double dz = d + dilation * 2;
			double hw = dx / 2, hh = dy / 2, hd = dz / 2;

			// Points
			var p1 = new Point3D(x - hw, y - hh, z + hd);
			var p2 = new Point3D(x + hw, y - hh, z + hd);
			var p3 = new Point3D(x + hw, y + hh, z + hd);
			var p4 = new Point3D(x - hw, y + hh, z + hd);
			var p5 = new Point3D(x - hw, y - hh, z - hd);
			var p6 = new Point3D(x + hw, y - hh, z - hd);
			var p7 = new Point3D(x + hw, y + hh, z - hd);
			var p8 = new Point3D(x - hw, y + hh, z - hd);

			// INVERTED Winding Order + Inverted Normals
			// Top
			AddInvertedFace(mesh, p4, p3, p7, p8);
			// Bottom
			AddInvertedFace(mesh, p2, p1, p5, p6);
			// Right
			AddInvertedFace(mesh, p2, p6, p7, p3);
			// Front
			AddInvertedFace(mesh, p1, p2, p3, p4);
			// Left
			AddInvertedFace(mesh, p5, p1, p4, p8);
			// Back
			AddInvertedFace(mesh, p6, p5, p8, p7);

			var mat = new DiffuseMaterial(new SolidColorBrush(Colors.Black));

			var model = new GeometryModel3D(mesh, mat);
			model.Transform = trans;
			return model;
		}

		// Helper for Outline: Creates faces INVERTED (CW vs CCW)
		private void AddInvertedFace(MeshGeometry3D mesh, Point3D p0, Point3D p1, Point3D p2, Point3D p3)
		{
			// Works like AddFace but adds no texture coordinates, which a solid brush does not
			// need. (0,2,1) and (2,0,3) reverse (0,1,2) and (2,3,0), so the normal points into the
			// box.
			int i = mesh.Positions.Count;
			mesh.Positions.Add(p0);
			mesh.Positions.Add(p1);
			mesh.Positions.Add(p2);
			mesh.Positions.Add(p3);

			// Standard 3D = 0,1,2, 2,3,0
			// Inverted = 0,2,1, 2,0,3 (Reverses Normal)
			mesh.TriangleIndices.Add(i);
			mesh.TriangleIndices.Add(i + 2);
			mesh.TriangleIndices.Add(i + 1);

			mesh.TriangleIndices.Add(i + 2);
			mesh.TriangleIndices.Add(i);
			mesh.TriangleIndices.Add(i + 3);
		}

		private BitmapSource LoadBitmapRaw(string path)
		{
			// A null or empty path, or any exception while opening or decoding, returns null;
			// callers treat that as a missing texture.
			if (string.IsNullOrEmpty(path)) return null;
			try
			{
				var bmp = new BitmapImage();
				bmp.BeginInit();
				bmp.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
				// OnLoad reads every pixel during EndInit so the file is not held afterwards.
				// IgnoreImageCache makes a repeated load of the same path read the file again.
				bmp.CacheOption = BitmapCacheOption.OnLoad;
				bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
				bmp.EndInit();
				return bmp;
			}
			catch { return null; }
		}
	}
}

/*
 * Runs a two-side race game on a board of three rows of eight cells. Each side starts with seven
 * pieces in home slots and moves them along its own path by a roll of 1 to 4, and a flipped piece
 * leaves the board only on an exact roll. Play moves through the controller's timed actions:
 * NextTurn saves and spins the dice, and Roll sets the value, then passes the turn, calls
 * ComputerTurn or waits for Touch. TurnPiece animates a move cell by cell through AnimateTurn,
 * then PerformTurn commits it, handles captures and calls NextTurn again. Board state lives in
 * m_cells and is saved to and restored from Player.Data as a delimited string, and ValidTurn holds
 * the move rules that touch input, the AI and the skip check all share.
 */
using RunMobile.Utility;
using RunMobile.UI;
using System;
using System.Collections.Generic;
using System.Text;
using DORRATRO.BusinessLogic;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Ur : BaseMiniGame
	{
		/// <summary>
		/// Board geometry is in the background sprite's own pixel units, so a board cell's centre
		/// lies column*(121+16)+60.5 across and row*(121+11)+60.5 down from s_boardStart.
		/// </summary>
		private static readonly float s_cellSize;
		private static readonly float s_pieceSize;
		private static readonly float s_diceSize;
		private static readonly float s_columnPadding;
		private static readonly float s_rowPadding;
		/// <summary>
		/// Every entry of s_positions is stored relative to this corner, and MoveTo adds it back to
		/// get a position in board-sprite space.
		/// </summary>
		private static readonly Vector2 s_boardStart;
		private static readonly Vector2 s_blackHouseStart;
		private static readonly Vector2 s_whiteHouseStart;
		/// <summary>
		/// Positions ending in H are used when the constructor's wide flag is false (dice in a row
		/// above and below the board); the others place the dice in columns beside the board.
		/// </summary>
		private static readonly Vector2 s_whiteDiceStartH;
		private static readonly Vector2 s_blackDiceStartH;
		private static readonly Vector2 s_whiteCountPositionH;
		private static readonly Vector2 s_blackCountPositionH;
		private static readonly Vector2 s_whiteDiceStart;
		private static readonly Vector2 s_blackDiceStart;
		private static readonly Vector2 s_whiteCountPosition;
		private static readonly Vector2 s_blackCountPosition;
		/// <summary>
		/// Score of each die face by frame index: three of the six faces count one, so each die
		/// adds 0 or 1 to the roll.
		/// </summary>
		private static readonly bool[] s_diceValues;
		/// <summary>
		/// Cell type codes, as stored per board cell in s_gameField.
		/// </summary>
		private static int CellNone;
		private static int CellEyes;
		private static int CellFive;
		private static int CellRose;
		private static int CellExit;
		private static int CellOasis;
		/// <summary>
		/// Piece type codes, also used as the piece sprite's frame; the Flip variants mark a piece
		/// whose Turn has reached FlipTurn.
		/// </summary>
		private static int PieceBlack;
		private static int PieceBlackFlip;
		private static int PieceWhite;
		private static int PieceWhiteFlip;
		/// <summary>
		/// Indices into s_positions and m_cells past the 24 board cells: seven black home slots
		/// from 24, seven white from 31, and cell 38 where a piece leaves play.
		/// </summary>
		private static int SpecialBlackCells;
		private static int SpecialWhiteCells;
		private static int SpecialRemove;
		/// <summary>
		/// Cell 14 lies on both paths twice, at path index 10 and again at 16.
		/// </summary>
		private static int SpecialG2Cell;
		/// <summary>
		/// Path index from which a piece counts as flipped; index 13 is cell 15 on both paths.
		/// </summary>
		private static int FlipTurn;
		/// <summary>
		/// These speeds divide the travel distance in MoveTo, so a larger value moves faster and 0
		/// snaps into place.
		/// </summary>
		private static int DropReturnSpeed;
		private static int ComputerTurnSpeed;
		private static int AttackReturnSpeed;
		/// <summary>
		/// Cell type per board cell, row-major over three rows of eight; a CellNone cell can never
		/// be entered.
		/// </summary>
		private static readonly int[] s_gameField;
		/// <summary>
		/// path[t] is the cell a piece stands on at Turn t; both paths run along the middle row
		/// from index 4 and back from index 16, and end at 38, so leaving needs Turn+dice to be
		/// exactly 23.
		/// </summary>
		private static readonly int[] s_whitePath;
		private static readonly int[] s_blackPath;
		/// <summary>
		/// 24 board cells, 7 + 7 home slots and the removal cell: 39 entries.
		/// </summary>
		private static readonly Vector2[] s_positions;

		/// <summary>
		/// One list per s_positions index; the last item in a list is the top of that stack and the
		/// only one ValidTurn lets move.
		/// </summary>
		private List<UrPieceObject>[] m_cells;
		/// <summary>
		/// The piece following the pointer in drag mode; null when nothing is being dragged.
		/// </summary>
		private UrPieceObject m_drag;
		private WindowObject[] m_whiteDice;
		private WindowObject[] m_blackDice;
		private WindowObject m_whiteCountBack;
		private WindowObject m_whiteCount;
		private WindowObject m_blackCountBack;
		private WindowObject m_blackCount;
		/// <summary>
		/// Step count from the latest Roll, 1 to 4; every move check adds it to a piece's Turn.
		/// </summary>
		private int m_diceValue;
		private bool m_whiteTurn;
		/// <summary>
		/// Stays -1 until the first NextTurn, and Save stores nothing while it is -1.
		/// </summary>
		private int m_turnNumber;
		private bool m_dragMode;
		/// <summary>
		/// A negative level leaves that side to touch input; 0 picks randomly, 1 takes the first
		/// candidate, and 2 or more use the heuristics in ComputerTurn, with more rules enabled at
		/// 3 and 4.
		/// </summary>
		private int m_blackAiLevel;
		private int m_whiteAiLevel;

		static Ur()
		{
			s_cellSize = 121f;
			s_pieceSize = 58f;
			s_diceSize = 90f;
			s_columnPadding = 16f;
			s_rowPadding = 11f;
			s_boardStart = new Vector2(84f, 200f);
			s_blackHouseStart = new Vector2(82f, 120f);
			s_whiteHouseStart = new Vector2(82f, 680f);
			s_whiteDiceStartH = new Vector2(734f, 670f);
			s_blackDiceStartH = new Vector2(734f, 60f);
			s_whiteCountPositionH = new Vector2(1124f, 700f);
			s_blackCountPositionH = new Vector2(1124f, 90f);
			s_whiteDiceStart = new Vector2(1284f, 184f);
			s_blackDiceStart = new Vector2(-105f, 350f);
			s_whiteCountPosition = new Vector2(1314f, 550f);
			s_blackCountPosition = new Vector2(-75f, 244f);
			s_diceValues = new bool[]{ false, false, true, true, false, true };
			CellNone = 0;
			CellEyes = 1;
			CellFive = 2;
			CellRose = 3;
			CellExit = 4;
			CellOasis = 5;
			PieceBlack = 0;
			PieceBlackFlip = 1;
			PieceWhite = 2;
			PieceWhiteFlip = 3;
			SpecialBlackCells = 24;
			SpecialWhiteCells = 31;
			SpecialRemove = 38;
			SpecialG2Cell = 14;
			FlipTurn = 13;
			DropReturnSpeed = 3;
			ComputerTurnSpeed = 1;
			AttackReturnSpeed = 2;
			s_gameField = new int[]{ 3, 1, 2, 1, 0, 0, 3, 6, 4, 2, 5, 3, 2, 5, 1, 2, 3, 1, 2, 1, 0, 0, 3, 6 };
			s_whitePath = new int[]{ 19, 18, 17, 16, 8, 9, 10, 11, 12, 13, 14, 22, 23, 15, 7, 6, 14, 13, 12, 11, 10, 9, 8, 38 };
			s_blackPath = new int[]{ 3, 2, 1, 0, 8, 9, 10, 11, 12, 13, 14, 6, 7, 15, 23, 22, 14, 13, 12, 11, 10, 9, 8, 38 };
			s_positions = new Vector2[s_gameField.Length + 7 + 7 + 1];

			// Example: cell 9 is column 1, row 1, giving (197.5, 192.5).
			for (int cell = 0; cell < s_gameField.Length; cell++) {
				int column = cell % 8;
				int row = cell / 8;
				s_positions[cell] = new Vector2(column * (s_cellSize + s_columnPadding) + s_cellSize / 2, row * (s_cellSize + s_rowPadding) + s_cellSize / 2);
			}
			for (int cell = 0; cell < 7; cell++) {
				// Home slots sit in a row 58+16 = 74 apart; subtracting s_boardStart keeps them
				// relative like the board cells.
				s_positions[cell + SpecialBlackCells] = new Vector2(cell * (s_pieceSize + s_columnPadding) + s_pieceSize / 2 + s_blackHouseStart.X, s_blackHouseStart.Y) - s_boardStart;
				s_positions[cell + SpecialWhiteCells] = new Vector2(cell * (s_pieceSize + s_columnPadding) + s_pieceSize / 2 + s_whiteHouseStart.X, s_whiteHouseStart.Y) - s_boardStart;
			}
			// The removal cell sits one column left of the grid in row 1, matching GetCell's
			// SpecialRemove test: (-76.5, 192.5).
			s_positions[SpecialRemove] = new Vector2(-1 * (s_cellSize + s_columnPadding) + s_cellSize / 2, s_cellSize + s_rowPadding + s_cellSize / 2);
		}

		public Ur(
			GameController controller,
			PlayerBase player,
			Vector2 startPosition)
			: base(controller, controller.CreateSprite("ur_back_new", startPosition), player, false, false)
		{
			// A stored "ur_wide" of true gives wide = false. With wide true, 400 scaled pixels of
			// width are kept free and the dice go in columns at the sides.
			bool wide = true;
			if (Player.Data.ContainsKey("ur_wide")) {
				wide = !(bool)Player.Data["ur_wide"];
			}
			// The board first fills the width left after the margin, then is shrunk if its scaled
			// height would not fit the screen.
			Scale = (controller.ScreenWidth - (wide ? 400 : 20) * controller.ScreenScale) / Sprite.Size.X;
			if (Scale * Sprite.Size.Y > controller.ScreenHeight) {
				Scale = controller.ScreenHeight / Sprite.Size.Y;
			}

			// Both AI levels are written back so the keys always exist; with no stored value the
			// level is 0, so the computer plays that side.
			if (Player.Data.ContainsKey("ur_ai")) {
				m_blackAiLevel = (int)Player.Data["ur_ai"];
			}
			Player.Data["ur_ai"] = m_blackAiLevel;
			if (Player.Data.ContainsKey("ur_ai_white")) {
				m_whiteAiLevel = (int)Player.Data["ur_ai_white"];
			}
			Player.Data["ur_ai_white"] = m_whiteAiLevel;

			if (Scale * Sprite.Size.Y > Controller.ScreenHeight) {
				Scale = Controller.ScreenHeight / Sprite.Size.Y;
			}
			// The int casts centre the board on whole pixels.
			Position = new Vector2((int)(Controller.ScreenWidth - Sprite.Size.X * Scale) / 2, (int)(Controller.ScreenHeight - Sprite.Size.Y * Scale) / 2);

			m_dragMode = false;
			m_whiteTurn = false;
			// -1 makes the first NextTurn skip saving and then count up to 0.
			m_turnNumber = -1;
			m_cells = new List<UrPieceObject>[s_positions.Length];
			for (int i = 0; i < m_cells.Length; i++) {
				m_cells[i] = new List<UrPieceObject>();
			}

			m_whiteDice = new WindowObject[3];
			m_blackDice = new WindowObject[3];
			for (int i = 0; i < 3; i++) {
				m_whiteDice[i] = new WindowObject(
					this,
					controller.CreateSprite("ur_dice", wide ? new Vector2(s_whiteDiceStart.X, s_whiteDiceStart.Y + i * s_diceSize) : new Vector2(s_whiteDiceStartH.X + i * s_diceSize, s_whiteDiceStartH.Y)));
				m_whiteDice[i].Scale = 0.75f;
				// A random starting face for the dice animation; Roll sets the final frame.
				m_whiteDice[i].Sprite.Percent = Utils.GetRandomInt(0, 6);
				AddChild(m_whiteDice[i]);

				m_blackDice[i] = new WindowObject(
					this,
					controller.CreateSprite("ur_dice", wide ? new Vector2(s_blackDiceStart.X, s_blackDiceStart.Y + i * s_diceSize) : new Vector2(s_blackDiceStartH.X + i * s_diceSize, s_blackDiceStartH.Y)));
				m_blackDice[i].Scale = 0.75f;
				m_blackDice[i].Sprite.Percent = Utils.GetRandomInt(0, 6);
				AddChild(m_blackDice[i]);
			}
			// Each counter is two sprites: a back fixed at frame 4 and a value whose frame Roll
			// sets to dice-1.
			m_whiteCountBack = new WindowObject(this, controller.CreateSprite("ur_count", wide ? s_whiteCountPosition : s_whiteCountPositionH));
			m_whiteCountBack.Sprite.Frame = 4;
			m_whiteCountBack.Scale = 0.75f;
			AddChild(m_whiteCountBack);
			m_whiteCount = new WindowObject(this, controller.CreateSprite("ur_count", wide ? s_whiteCountPosition : s_whiteCountPositionH));
			m_whiteCount.Scale = 0.75f;
			AddChild(m_whiteCount);
			m_blackCountBack = new WindowObject(this, controller.CreateSprite("ur_count", wide ? s_blackCountPosition : s_blackCountPositionH));
			m_blackCountBack.Sprite.Frame = 4;
			m_blackCountBack.Scale = 0.75f;
			AddChild(m_blackCountBack);
			m_blackCount = new WindowObject(this, controller.CreateSprite("ur_count", wide ? s_blackCountPosition : s_blackCountPositionH));
			m_blackCount.Scale = 0.75f;
			AddChild(m_blackCount);

			bool restored = false;
			if (Player.Data.ContainsKey("ur_game") && !string.IsNullOrEmpty((string)Player.Data["ur_game"])) {
				try {
					// Room for 14 pieces; a save with more throws here, is caught below and falls
					// back to a fresh layout.
					int[][] piecesData = new int[14][];
					int pieces = 0;
					// Example "9,2,4|24,0,-1|...|5,1": entries with three fields are pieces, and
					// any other entry is the turn record.
					string[] splitted = ((string)Player.Data["ur_game"]).Split(new char[]{ '|' });
					foreach (string piece in splitted) {
						string[] data = piece.Split(new char[]{ ',' });

						if (data.Length == 3) {
							int cell = int.Parse(data[0]);
							int type = int.Parse(data[1]);
							int turn = int.Parse(data[2]);
							piecesData[pieces] = new int[]{ cell, type, turn };
							pieces++;
						}
						else {
							int turnNumber = int.Parse(data[0]);
							int turnType = 0;
							if (data.Length > 1) {
								turnType = int.Parse(data[1]);
							}
							// NextTurn(true) runs right after construction and flips the side. So
							// the side stored here is the one not to move next: the side that had
							// just moved, or after a rose the other side, and play resumes with
							// the side that was to move next.
							m_whiteTurn = turnType == 0;
							m_turnNumber = turnNumber;
						}
					}
					// A load with fewer than two pieces is treated as corrupt and replaced by a
					// fresh layout.
					if (pieces > 1) {
						for (int i = 0; i < pieces; i++) {
							UrPieceObject piece = new UrPieceObject(
								this,
								controller.CreateSprite("ur_piece", s_positions[piecesData[i][0]] + s_boardStart),
								piecesData[i][0],
								piecesData[i][1],
								piecesData[i][2]);
							// Speed 0 snaps the piece; stacking is measured before Add, so the
							// first piece in a cell gets no offset and each later one shifts
							// further.
							piece.MoveTo(piece.Cell, 0, true, null);
							m_cells[piece.Cell].Add(piece);
							AddChild(piece);
						}
						restored = true;
					}
				}
				catch (Exception ex) {
					Console.Error.WriteLine("Error loading game: " + ex);
				}
			}

			// A fresh layout puts all seven pieces of each side into their home slots with Turn
			// -1.
			if (!restored) {
				for (int cell = 0; cell < 7; cell++) {
					UrPieceObject piece;

					piece = new UrPieceObject(
						this,
						controller.CreateSprite("ur_piece", s_positions[cell + SpecialWhiteCells] + s_boardStart),
						cell + SpecialWhiteCells,
						PieceWhite,
						-1);
					m_cells[piece.Cell].Add(piece);
					AddChild(piece);

					piece = new UrPieceObject(
						this,
						controller.CreateSprite("ur_piece", s_positions[cell + SpecialBlackCells] + s_boardStart),
						cell + SpecialBlackCells,
						PieceBlack,
						-1);
					m_cells[piece.Cell].Add(piece);
					AddChild(piece);
				}
			}

			((GameController)Controller).AddAction(new ComplexAction<bool>(NextTurn, true, 10));
		}

		/// <summary>
		/// Called at the start of every NextTurn, after the move has been committed, so a save
		/// holds the board as it stands before the next roll.
		/// </summary>
		private void Save(bool changeSide)
		{
			// An empty value is also what the constructor treats as nothing to restore.
			if (m_turnNumber == -1) {
				Player.Data["ur_game"] = string.Empty;
				return;
			}
			// Each piece is written as "cell,type,turn", separated by '|', followed by
			// "turnNumber,side". The cell is the m_cells index, so home and board slots both
			// round-trip. The side is the one not to move next: it changes unless a rose keeps it.
			StringBuilder builder = new StringBuilder(168);
			// The StringBuilder capacity is only an initial size; longer saves still work.
			for (int i = 0; i < m_cells.Length; i++) {
				for (int j = 0; j < m_cells[i].Count; j++) {
					if (builder.Length > 0) builder.Append('|');
					builder.Append(i);
					builder.Append(',');
					builder.Append(m_cells[i][j].Type);
					builder.Append(',');
					builder.Append(m_cells[i][j].Turn);
				}
			}
			builder.Append('|');
			builder.Append(m_turnNumber);
			builder.Append(',');
			// Example: white just moved, so changeSide is true and 0 is written; loading sets
			// m_whiteTurn to true and NextTurn(true) hands play to black.
			builder.Append(m_whiteTurn == changeSide ? 0 : 1);
			Player.Data["ur_game"] = builder.ToString();
		}

		/// <summary>
		/// Two Player.Data flags are polled here; each one replaces this window with a new Ur built
		/// by the constructor.
		/// </summary>
		public override bool Update()
		{
			// Restart clears the save first, so the rebuilt game lays out fresh pieces.
			if (Player.Data.ContainsKey("ur_restart")) {
				Player.Data["ur_game"] = string.Empty;
				Player.Data.Remove("ur_restart");
				Player.Data.Remove("ur_win");
				Player.Data.Remove("ur_update");

				Remove();
				Controller.Windows.Add(new Ur((GameController)Controller, Player, new Vector2(0, 0)));
				return true;
			}
			// The save is kept, so the rebuilt game re-reads the layout and AI settings and
			// resumes from the last turn start with a new roll.
			if (Player.Data.ContainsKey("ur_update")) {
				Player.Data.Remove("ur_update");
				Remove();
				Controller.Windows.Add(new Ur((GameController)Controller, Player, new Vector2(0, 0)));
				return true;
			}

			return base.Update();
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			// Child windows get the touch first.
			if (base.Touch(x, y, press, unpress, pointer)) {
				return true;
			}
			// Once CompleteGame has run, touches fall through to other windows.
			if (Player.Data.ContainsKey("ur_win")) {
				return false;
			}

			// Converts screen coordinates into the board sprite's space, where s_positions plus
			// s_boardStart lies.
			float boardX = (x - Position.X) / Scale;
			float boardY = (y - Position.Y) / Scale;

			bool validTurn = false;
			int cell = GetCell(boardX, boardY);

			// Validity is worked out on every event so the dragged piece can be tinted while it
			// moves.
			if (m_drag != null) {
				validTurn = ValidTurn(cell, m_drag);
			}

			if (unpress && m_drag != null) {
				// Dropping on the piece's own cell passes ValidTurn, so it is excluded here and
				// the piece slides back instead of moving.
				if (validTurn && cell != m_drag.Cell) {
					// A drop commits at once through PerformTurn, without the cell-by-cell
					// animation.
					PerformTurn(m_drag, cell, m_drag.Turn + m_diceValue);
				}
				else {
					m_drag.Sprite.ColorTint(unchecked((int)0xFFFFFFFF)); // White - no tint
					m_drag.MoveTo(m_drag.Cell, DropReturnSpeed, true, null);
				}
				m_drag = null;
				return true;
			}
			else if (m_drag != null) {
				m_drag.Position = new Vector2(boardX, boardY);
				if (!validTurn) {
					m_drag.Sprite.ColorTint(unchecked((int)0x4FFF5500));
				}
				else {
					m_drag.Sprite.ColorTint(unchecked((int)0xFFFFFFFF)); // White - no tint
				}
				return true;
			}
			else if (press) {
				UrPieceObject piece = null;
				// Takes the top piece of the touched cell; if it belongs to the other side, the
				// fallback below is skipped and nothing moves.
				if (cell != -1 && m_cells[cell].Count > 0) {
					piece = m_cells[cell][m_cells[cell].Count - 1];
				}
				// Home slots lie above and below the grid, where GetCell returns -1, so home
				// pieces can be picked only through this sprite hit test.
				if (piece == null) {
					foreach(WindowObject obj in Children) {
						if (obj is UrPieceObject && ((UrPieceObject)obj).White == m_whiteTurn && obj.Sprite.HitTest(x, y)) {
							piece = (UrPieceObject)obj;
							break;
						}
					}
				}
				if (piece != null && piece.White == m_whiteTurn) {
					if (m_dragMode) {
						m_drag = piece;
						AddChild(m_drag);
					}
					else {
						// After a successful tap move, input stays off until the next Roll hands
						// control back.
						if(TurnPiece(piece)) {
							Controlling = false;
						}
					}
				}

				return true;
			}
			return true;
		}

		/// <summary>
		/// win is true when white has run out of pieces first.
		/// </summary>
		private void CompleteGame(bool win)
		{
			Controlling = true;
			Player.Data["ur_win"] = true;
			Player.Data["ur_game"] = string.Empty;
			for (int i = 0; i < 3; i++) {
				m_whiteDice[i].Visible = false;
				m_blackDice[i].Visible = false;
			}
			m_whiteCount.Visible = false;
			m_whiteCountBack.Visible = false;
			m_blackCount.Visible = false;
			m_blackCountBack.Visible = false;
			Controller.Windows.Add(new GameOver((GameController)Controller, Player, new Vector2(Controller.ScreenWidth/2, 0), win));
		}

		/// <summary>
		/// Maps a board-space point to a board cell index, to the removal cell, or to -1. Example:
		/// (300, 350) gives column 216/137 = 1 and row 150/132 = 1, so cell 9.
		/// </summary>
		private int GetCell(float x, float y)
		{
			if (y < s_boardStart.Y) {
				return -1;
			}

			// The int cast truncates toward zero, so a point just left of the grid also gives
			// column 0; the x checks below catch that case.
			int column = (int)((x - s_boardStart.X) / (s_cellSize + s_columnPadding));
			int row = (int)((y - s_boardStart.Y) / (s_cellSize + s_rowPadding));

			if (x < s_boardStart.X && row == 1) {
				return SpecialRemove;
			}
			if (x < s_boardStart.X) {
				return -1;
			}
			if (column >= 8 || row >= 3) {
				return -1;
			}
			return column + row * 8;
		}

		/// <summary>
		/// changeSide is false after landing on a rose, so the same side rolls again.
		/// </summary>
		private void NextTurn(bool changeSide)
		{
			// Input stays off while the dice spin; Roll turns it back on when a side needs touch
			// input.
			Controlling = false;
			Save(changeSide);
			m_turnNumber++;
			if (changeSide) {
				m_whiteTurn = !m_whiteTurn;
			}
			m_whiteCountBack.Visible = m_whiteTurn;
			m_whiteCount.Visible = false;
			m_blackCountBack.Visible = !m_whiteTurn;
			m_blackCount.Visible = false;
			for (int i = 0; i < 3; i++) {
				m_whiteDice[i].Visible = m_whiteTurn;
				m_blackDice[i].Visible = !m_whiteTurn;
				// Both dice sets are re-randomised and restarted, but only the current side's set
				// is visible.
				m_whiteDice[i].Sprite.Percent = Utils.GetRandomInt(0, 6);
				m_blackDice[i].Sprite.Percent = Utils.GetRandomInt(0, 6);
				m_whiteDice[i].Sprite.Resume();
				m_blackDice[i].Sprite.Resume();
			}
			((GameController)Controller).AddAction(new SimpleAction(Roll, 750));
			((GameController)Controller).AddAction(new SimpleAction(() => { GameSound.PlaySound("roll"); }, 250));
		}

		/// <summary>
		/// Sets m_diceValue, shows it, then passes the turn, schedules the AI, or waits for touch
		/// input.
		/// </summary>
		private void Roll()
		{
			m_diceValue = 0;
			int side;
			for (int i = 0; i < 3; i++) {
				// Both sets show the same face, so they agree whichever one is visible.
				side = Utils.GetRandomInt(0, 6);
				m_whiteDice[i].Sprite.Pause();
				m_blackDice[i].Sprite.Pause();
				m_whiteDice[i].Sprite.Frame = side;
				m_blackDice[i].Sprite.Frame = side;
				if (s_diceValues[side]) {
					m_diceValue += 1;
				}
			}
			// Example: faces 2, 0, 5 score 1+0+1 = 2; faces 0, 1, 4 score 0, which counts as 4.
			if (m_diceValue == 0) {
				m_diceValue = 4;
			}

			m_whiteCountBack.Visible = m_whiteTurn;
			m_whiteCount.Visible = m_whiteTurn;
			m_whiteCount.Sprite.Frame = m_diceValue - 1;
			m_blackCountBack.Visible = !m_whiteTurn;
			m_blackCount.Visible = !m_whiteTurn;
			m_blackCount.Sprite.Frame = m_diceValue - 1;

			bool anyValidTurn = false;
			// Home pieces are children too, so they count. If no piece can move, the counter is
			// tinted and the turn passes after 2000.
			foreach(WindowObject obj in Children) {
				if (obj is UrPieceObject && ((UrPieceObject)obj).White == m_whiteTurn && CanTurnPiece((UrPieceObject)obj)) {
					anyValidTurn = true;
					break;
				}
			}
			System.Console.WriteLine("White turn: {0}, can move: {1}, dice {2}", m_whiteTurn, anyValidTurn, m_diceValue);
			if (!anyValidTurn) {
				m_whiteCount.Sprite.ColorTint(unchecked((int)0x7F800000));
				m_blackCount.Sprite.ColorTint(unchecked((int)0x7F800000));
				GameSound.PlaySound("tock");
				((GameController)Controller).AddAction(new ComplexAction<bool>(NextTurn, true, 2000));
			}
			else {
				m_whiteCount.Sprite.ColorTint(unchecked((int)0xFFFFFFFF)); // White - no tint
				m_blackCount.Sprite.ColorTint(unchecked((int)0xFFFFFFFF)); // White - no tint
				// A level of 0 or more means the computer plays this side.
				if ((m_whiteTurn && m_whiteAiLevel >= 0 ) || (!m_whiteTurn && m_blackAiLevel >= 0)) {
					((GameController)Controller).AddAction(new ComplexAction<bool>(ComputerTurn, m_whiteTurn, 500));
				}
				else {
					Controlling = true;
				}
			}
		}

		/// <summary>
		/// Picks one move for the side and plays it through TurnPiece, or passes the turn when
		/// nothing can move.
		/// </summary>
		private void ComputerTurn(bool white)
		{
			List<UrPieceObject> validActions = new List<UrPieceObject>();
			int[] path = white ? s_whitePath : s_blackPath;

			// Only board cells 0 to 23 are scanned here; home pieces are added below.
			for (int i = 0; i < SpecialBlackCells; i++) {
				foreach(UrPieceObject o in m_cells[i]) {
					if (o != null && o.White == white && CanTurnPiece(o)) {
						validActions.Add(o);
					}
				}
			}

			// Higher Turn sorts first, so the most advanced piece leads the list.
			validActions.Sort((one, another) => one.Turn <= another.Turn ? 1 : -1);

			// Any home piece has Turn -1 and the same move, so only the first occupied slot is
			// looked at. The loop stops there even if that piece cannot move, and the home option
			// always goes last.
			for (int i = 0; i < 7; i++) {
				int cell = i + (white ? SpecialWhiteCells : SpecialBlackCells);
				if (m_cells[cell].Count > 0) {
					UrPieceObject o = m_cells[cell][0];
					if(CanTurnPiece(o)) {
						validActions.Add(o);
					}
					break;
				}
			}

			if (validActions.Count == 1) {
				System.Console.WriteLine("AI: only possible move");
				TurnPiece(validActions[0]);
				return;
			}

			int level = white ? m_whiteAiLevel : m_blackAiLevel;
			System.Console.WriteLine("AI: level " + level);
			if (validActions.Count > 0) {
				if (level == 0) {
					// dumb
					int i = Utils.GetRandomInt(0, validActions.Count);
					TurnPiece(validActions[i]);
				}
				else if (level == 1) {
					// monkey-see-monkey-do
					TurnPiece(validActions[0]);
				}
				else {
					// default (and intellectual) AI
					List<UrPieceObject> rosePieces = new List<UrPieceObject>();
					List<UrPieceObject> attackPieces = new List<UrPieceObject>();
					List<UrPieceObject> attackFlipPieces = new List<UrPieceObject>();
					List<UrPieceObject> blockPieces = new List<UrPieceObject>();
					List<UrPieceObject> safePieces = new List<UrPieceObject>();
					List<UrPieceObject> controlPieces = new List<UrPieceObject>();
					UrPieceObject exitPiece = null;
					UrPieceObject homePiece = null;
					// path[o.Turn + m_diceValue] is in range because CanTurnPiece already checked
					// it against the path length.
					foreach (UrPieceObject o in validActions) {
						int cell = path[o.Turn + m_diceValue];
						// Exit candidates skip the other lists; if there are several, the last one
						// is kept.
						if (cell == SpecialRemove) {
							exitPiece = o;
							continue;
						}
						if (s_gameField[cell] == CellRose) {
							rosePieces.Add(o);
						}
						else if (s_gameField[cell] == CellOasis) {
							if (m_cells[cell].Count > 0 && m_cells[cell][m_cells[cell].Count - 1].White != white) {
								blockPieces.Add(o);
							}
						}
						// An attack needs exactly one opposing piece on a cell that is not an
						// oasis.
						if (m_cells[cell].Count == 1 && m_cells[cell][0].White != white && s_gameField[cell] != CellOasis) {
							if (cell == 9 || cell == 15) {
								System.Console.WriteLine("Have attack on b2 or h2 field!");
							}
							if (m_cells[cell][0].Flip) {
								attackFlipPieces.Add(o);
							}
							attackPieces.Add(o);
						}
						if (o.Turn == -1) {
							homePiece = o;
						}
						// && binds tighter than ||, so the Flip test applies only to the CellExit
						// term. Safe means cell 14, path index 11, 12, 14 or 15, an oasis, or the
						// exit cell for a flipped piece.
						if (cell == SpecialG2Cell || o.Turn + m_diceValue == FlipTurn - 2 || o.Turn + m_diceValue == FlipTurn - 1
							|| o.Flip && s_gameField[cell] == CellExit || s_gameField[cell] == CellOasis || o.Turn + m_diceValue == FlipTurn + 1 || o.Turn + m_diceValue == FlipTurn + 2) {
							safePieces.Add(o);
						}
						// Control means an empty cell 14, or reaching path index 11 or 12.
						if (cell == SpecialG2Cell && m_cells[cell].Count == 0 || o.Turn + m_diceValue == FlipTurn - 1 || o.Turn + m_diceValue == FlipTurn - 2) {
							controlPieces.Add(o);
						}
					}

					// Rules are tried in this fixed priority order, and the level gates which ones
					// apply.
					if (level >= 4 && attackFlipPieces.Count > 0) {
						TurnPiece(attackFlipPieces[0]);
						System.Console.WriteLine("AI: Attack Flip move");
					}
					else if (rosePieces.Count > 0) {
						TurnPiece(rosePieces[0]);
						System.Console.WriteLine("AI: Rose move");
					}
					else if (attackPieces.Count > 0) {
						// Takes the last attacker: the least advanced board piece, or the home
						// piece, which always sits last.
						TurnPiece(attackPieces[attackPieces.Count-1]);
						System.Console.WriteLine("AI: Attack move");
					}
					else if (level >= 3 && exitPiece != null && !(level >= 4 && m_diceValue == 1)) {
						TurnPiece(exitPiece);
						System.Console.WriteLine("AI: Exit move");
					}
					else if (level >= 3 && controlPieces.Count > 0) {
						TurnPiece(controlPieces[0]);
						System.Console.WriteLine("AI: Control move");
					}
					else if (level >= 3 && blockPieces.Count > 0) {
						TurnPiece(blockPieces[0]);
						System.Console.WriteLine("AI: Block move");
					}
					else if (level >= 3 && safePieces.Count > 0) {
						TurnPiece(safePieces[0]);
						System.Console.WriteLine("AI: Safe move");
					}
					else if (level < 4 && homePiece != null && m_cells[path[0]].Count == 0 && m_cells[path[1]].Count == 0 && m_cells[path[2]].Count == 0 && m_cells[path[3]].Count == 0) {
						TurnPiece(homePiece);
						System.Console.WriteLine("AI: Start move");
					}
					else {
						if (level >= 4) {
							// Each candidate gets a weight and the highest one is played.
							List<KeyValuePair<float, UrPieceObject>> preferredPieces = new List<KeyValuePair<float, UrPieceObject>>();
							int pos = validActions.Count;
							foreach(UrPieceObject o in validActions) {
								// Example: three plain candidates weigh 10.3, 10.2 and 10.1,
								// keeping the most-advanced-first order; the overrides below push
								// a candidate under every plain one.
								float weight = 10 + (pos--) * 0.1f;
								// exitPiece can only be set here at level 4 with a roll of 1,
								// because any other exit would have been taken above.
								if (o == exitPiece) {
									weight = 9;
								}
								else if (!o.Flip && o.Turn + m_diceValue == 4) {
									weight = 5;
								}
								else if (o.Turn + m_diceValue == FlipTurn) {
									weight = 4;
								}
								else if (o.Cell == SpecialG2Cell && m_cells[SpecialG2Cell].Count == 1 && o.Turn != FlipTurn - 1 && o.Turn != FlipTurn - 2) {
									weight = 3;
								}
								else if (o.Flip && s_gameField[path[o.Turn + m_diceValue]] == CellFive) {
									weight = 2;
								}
								else if (m_cells[o.Cell].Count > 1 && m_cells[o.Cell][m_cells[o.Cell].Count - 2].White != o.White) {
									weight = 1;
								}
								preferredPieces.Add(new KeyValuePair<float, UrPieceObject>(weight, o));
							}
							// Highest weight first; the loop below plays the first entry and
							// returns.
							preferredPieces.Sort((x, y) => x.Key < y.Key ? 1 : -1);
							foreach (KeyValuePair<float, UrPieceObject> o in preferredPieces) {
								TurnPiece(o.Value);
								System.Console.WriteLine("AI: Preffered move, weight " + o.Key);
								return;
							}
						}
						TurnPiece(validActions[0]);
						System.Console.WriteLine("AI: Other move");
					}
				}
			}
			else {
				// Tries this side's pieces from the far end of the path back, and passes the turn
				// if none can move.
				System.Console.WriteLine("AI: failsafe move");
				for (int i = path.Length - 1; i >= 0; i--) {
					foreach (UrPieceObject o in m_cells[path[i]]) {
						if (o != null && o.White == white) {
							if (TurnPiece(o)) {
								return;
							}
						}
					}
				}
				NextTurn(true);
			}
		}

		/// <summary>
		/// A check only: the piece's path cell at Turn+dice must exist and pass ValidTurn.
		/// </summary>
		private bool CanTurnPiece(UrPieceObject piece)
		{
			int[] path = piece.White ? s_whitePath : s_blackPath;
			int turn = piece.Turn + m_diceValue;
			if (turn < path.Length && ValidTurn(path[turn], piece)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts a move and reports whether it was legal; the board lists change only when
		/// PerformTurn runs at the end of the animation.
		/// </summary>
		private bool TurnPiece(UrPieceObject piece)
		{
			int[] path = piece.White ? s_whitePath : s_blackPath;
			int turn = piece.Turn + m_diceValue;
			if (turn < path.Length && ValidTurn(path[turn], piece)) {
				AddChild(piece);
				AnimateTurn(piece, turn);
				((GameController)Controller).AddAction(new ComplexAction<int>(PlayMoveSound, m_diceValue, 200));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Chooses the sound by step count; values outside 1 to 4 play nothing.
		/// </summary>
		private void PlayMoveSound(int value)
		{
			switch (value) {
				case 1:
					GameSound.PlaySound("push_short");
					break;
				case 2:
					GameSound.PlaySound("push_double");
					break;
				case 3:
					GameSound.PlaySound("push_medium");
					break;
				case 4:
					GameSound.PlaySound("push_long");
					break;
			}
		}

		/// <summary>
		/// Moves one path cell per call, calling itself again through the MoveTo callback.
		/// piece.Turn advances as it goes, but piece.Cell keeps the start cell so PerformTurn can
		/// take it out of the right list. Example: Turn 10 with a roll of 3 steps to 11, 12 and 13,
		/// flips at 13, then PerformTurn runs after 100.
		/// </summary>
		private void AnimateTurn(UrPieceObject piece, int turn)
		{
			var path = piece.White ? s_whitePath : s_blackPath;
			if (piece.Turn == turn) {
				((GameController)Controller).AddAction(new ComplexAction3<UrPieceObject, int, int>(PerformTurn, piece, path[turn], turn, 100));
			}
			else {
				piece.Turn += 1;
				if (piece.Turn >= FlipTurn && !piece.Flip) {
					piece.Flip = true;
				}
				int move = path[piece.Turn];
				// The stack offset applies only to the last step onto an occupied board cell; a
				// capture re-slides the piece later.
				piece.MoveTo(move, ComputerTurnSpeed, piece.Turn == turn && move < s_gameField.Length && m_cells[move].Count > 0, () => { AnimateTurn(piece, turn); });
			}
		}

		/// <summary>
		/// Commits a move to m_cells, handles leaving the board and captures, then starts the next
		/// turn.
		/// </summary>
		private void PerformTurn(UrPieceObject piece, int cell, int turn)
		{
			m_cells[piece.Cell].Remove(piece);
			if (cell == SpecialRemove) {
				// The counts include home slots, so a side is done only when every one of its
				// pieces has left through the removal cell.
				piece.Remove();
				int whitePieces = 0;
				int blackPieces = 0;
				for (int i = 0; i < m_cells.Length; i++) {
					foreach (UrPieceObject u in m_cells[i]) {
						if (u.White) {
							whitePieces++;
						}
						else {
							blackPieces++;
						}
					}
				}
				if (whitePieces == 0 || blackPieces == 0) {
					CompleteGame(whitePieces < blackPieces);
				}
				else {
					// Leaving the board never gives an extra turn.
					NextTurn(true);
				}
			}
			else {
				// Eyes and oasis cells are shared, so nothing is captured there; elsewhere
				// ValidTurn has already made sure the occupant is an opposing piece on the same
				// leg.
				if (m_cells[cell].Count > 0 && s_gameField[cell] != CellOasis && s_gameField[cell] != CellEyes) {
					UrPieceObject otherPiece = m_cells[cell][0];
					m_cells[cell].Remove(otherPiece);
					// Slides the mover to the plain cell position without a stack offset.
					piece.MoveTo(cell, ComputerTurnSpeed, false, null);

					// The captured piece goes to the first free home slot of its own side and
					// starts over, unflipped, at Turn -1.
					for (int i = 0; i < 7; i++) {
						int pos = i + (otherPiece.White ? SpecialWhiteCells : SpecialBlackCells);
						if (m_cells[pos].Count == 0) {
							otherPiece.MoveTo(pos, AttackReturnSpeed, false, null);
							otherPiece.Turn = -1;
							otherPiece.Cell = pos;
							m_cells[pos].Add(otherPiece);
							if (otherPiece.Flip)
								otherPiece.Flip = false;
							break;
						}
					}
				}
				piece.Cell = cell;
				piece.Turn = turn;
				m_cells[cell].Add(piece);
				if (piece.Turn >= FlipTurn && !piece.Flip) {
					piece.Flip = true;
				}
				// Landing on a rose keeps the same side to move.
				NextTurn(s_gameField[cell] != CellRose);
			}
		}

		/// <summary>
		/// The single rule check for moving piece to cell after m_diceValue steps. It returns true
		/// for the piece's own cell, and callers treat that as staying put.
		/// </summary>
		private bool ValidTurn(int cell, UrPieceObject piece)
		{
			if (cell == -1)
				return false;
			if (cell == piece.Cell)
				return true;
			// Only the top of a stack may move.
			if (m_cells[piece.Cell].Count > 1 && m_cells[piece.Cell][m_cells[piece.Cell].Count - 1] != piece) {
				return false;
			}

			if (cell == SpecialRemove) {
				// Leaving needs a flipped piece landing exactly on index 23.
				return piece.Flip && piece.Turn + m_diceValue == s_whitePath.Length - 1;
			}
			else if (cell >= SpecialBlackCells){
				return false;
			}

			if (s_gameField[cell] == CellNone)
				return false;

			if (m_cells[cell].Count > 0) {
				// A cell holds at most four pieces.
				if (m_cells[cell].Count >= 4) {
					return false;
				}
				// Eyes cells stack only pieces of the same side.
				if (s_gameField[cell] == CellEyes) {
					if (m_cells[cell][0].White != piece.White) {
						return false;
					}
					return true;
				}
				// An oasis takes pieces of either side.
				if (s_gameField[cell] == CellOasis) {
					return true;
				}
				if (m_cells[cell][0].White == piece.White) {
					return false;
				}
				// A flipped piece on the exit cell cannot be captured.
				if (s_gameField[cell] == CellExit && m_cells[cell][0].Flip) {
					return false;
				}
				// The mover's flip state after the move must match the occupant's, so a capture
				// happens only between pieces on the same leg of their paths.
				bool flip = piece.Turn + m_diceValue >= FlipTurn;
				if (m_cells[cell][0].Flip != flip) {
					return false;
				}
				return true;
			}
			else {
				// An empty target must be exactly the path cell at Turn+dice.
				if (piece.White && s_whitePath[piece.Turn + m_diceValue] != cell)
					return false;
				if (!piece.White && s_blackPath[piece.Turn + m_diceValue] != cell)
					return false;
				return true;
			}
		}

		/// <summary>
		/// A piece sprite holding its m_cells index, its type (side plus flip state) and its path
		/// index.
		/// </summary>
		private class UrPieceObject : WindowObject
		{
			private int m_cell;
			private int m_type;
			private int m_turn;

			/// <summary>
			/// Setting Flip keeps the piece's side and updates the sprite frame to match.
			/// </summary>
			public bool Flip
			{
				get
				{
					return m_type == PieceBlackFlip || m_type == PieceWhiteFlip;
				}
				set
				{
					m_type = value ? (White ? PieceWhiteFlip : PieceBlackFlip) : (White ? PieceWhite : PieceBlack);
					Sprite.Frame = m_type;
				}
			}

			public bool White
			{
				get
				{
					return m_type == PieceWhite || m_type == PieceWhiteFlip;
				}
			}

			public int Type
			{
				get
				{
					return m_type;
				}
			}

			/// <summary>
			/// -1 while in a home slot, otherwise the index into the piece's path.
			/// </summary>
			public int Turn
			{
				get
				{
					return m_turn;
				}
				set
				{
					m_turn = value;
				}
			}

			/// <summary>
			/// Index into m_cells; PerformTurn keeps it matched to the list that holds the piece.
			/// </summary>
			public int Cell
			{
				get
				{
					return m_cell;
				}
				set
				{
					m_cell = value;
				}
			}

			public UrPieceObject(WindowObject parent, SpriteBase sprite, int cell, int type, int turn)
				: base(parent, sprite)
			{
				sprite.Frame = type;
				m_cell = cell;
				m_type = type;
				m_turn = turn;
			}

			/// <summary>
			/// Moves the sprite to the position for cell, optionally shifted for stacking, and runs
			/// callback when a timed move ends.
			/// </summary>
			public void MoveTo(int cell, int speed, bool stack, Action callback)
			{
				Vector2 position = s_boardStart + s_positions[cell];
				if (stack) {
					// Shifts 6 up and left for each piece already in the cell; two already there
					// gives (-12, -12).
					position += new Vector2(-6, -6) * ((Ur)Parent).m_cells[cell].Count;
				}
				if (speed == 0) {
					Position = position;
				}
				else {
					// Duration is distance divided by speed, so speed 1 takes one unit per pixel
					// travelled.
					Move(position, (int)(position.Distance(Position) / speed), callback);
				}
			}
		}
	}
}

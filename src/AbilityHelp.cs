using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle's help panel for an ability that has the player pick gems, rows, columns or an area: it
/// shows the ability's name and instructions and how many picks are made, keeps the picked cells
/// highlighted, and runs the ability's confirm callback from its confirm button. The AI picks through
/// the same lists after SetupForAI, without the panel. The panel also shows a gem's info.
/// </summary>
public class AbilityHelp : Singleton<AbilityHelp>
{
	public GameObject panelRoot;
	public Text titleLabel;
	public Text messageLabel;
	public Text tallyLabel;
	public Button confirmButton;
	public Button clearButton;
	public GameObject gemInfoRoot;
	public Text gemInfoTitleLabel;
	public Text gemInfoDescLabel;

	private List<PZGameGridCell> m_SelectedGridCells = new List<PZGameGridCell>();
	private List<PZGameGridCell> m_SelectedRows = new List<PZGameGridCell>();
	private List<PZGameGridCell> m_SelectedColumns = new List<PZGameGridCell>();
	private int m_SelectCount;
	private Action m_ConfirmedCallback;
	private bool m_GemInfoShown;

	/// <summary>
	/// Every picked cell (for rows, columns and areas, all their cells with a gem), in picking order.
	/// </summary>
	public List<PZGameGridCell> SelectedGridCells
	{
		get { return m_SelectedGridCells; }
	}

	/// <summary>
	/// One cell for each picked row: the cell tapped to pick it.
	/// </summary>
	public List<PZGameGridCell> SelectedRows
	{
		get { return m_SelectedRows; }
	}

	/// <summary>
	/// One cell for each picked column: the cell tapped to pick it.
	/// </summary>
	public List<PZGameGridCell> SelectedColumns
	{
		get { return m_SelectedColumns; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (confirmButton != null)
		{
			confirmButton.onClick.AddListener(OnConfirmClicked);
		}
		if (clearButton != null)
		{
			clearButton.onClick.AddListener(ClearSelectedGridCells);
		}
		UnityUtils.SetActive(panelRoot, false);
		UnityUtils.SetActive(gemInfoRoot, false);
	}

	/// <summary>
	/// Opens the panel for a player's picks: selectCount picks of cells, or of columns, rows or one area
	/// when those flags say so. confirmedCallback runs when the player confirms.
	/// </summary>
	public void Show(string title, string message, int selectCount, Action confirmedCallback, bool selectColumns, bool selectRows, bool selectArea)
	{
		ClearSelectedGridCells();
		m_SelectCount = selectCount;
		m_ConfirmedCallback = confirmedCallback;
		UnityUtils.SetText(titleLabel, title);
		UnityUtils.SetText(messageLabel, message);
		UnityUtils.SetActive(panelRoot, true);
		ShowGemInfo(false);
		ShowConfirmButton(true, false);
		ShowClearButton(true);
		ShowTally(selectCount > 1 && !selectArea);
		UpdateTally();
	}

	/// <summary>
	/// Closes the panel; the picks are dropped.
	/// </summary>
	public void Hide()
	{
		ClearSelectedGridCells();
		m_ConfirmedCallback = null;
		m_SelectCount = 0;
		ShowGemInfo(false);
		UnityUtils.SetActive(panelRoot, false);
	}

	/// <summary>
	/// Gets the lists ready for the AI to make selectCount picks; nothing is shown.
	/// </summary>
	public void SetupForAI(int selectCount)
	{
		ClearSelectedGridCells();
		m_ConfirmedCallback = null;
		m_SelectCount = selectCount;
	}

	public bool IsGridCellSelected(PZGameGridCell gridCell)
	{
		return gridCell != null && m_SelectedGridCells.Contains(gridCell);
	}

	/// <summary>
	/// Picks a cell; select highlights it (matchCount goes to the gem's selection look). Once the picks
	/// are all made the oldest pick gives way, unless overLimit lets the cell in beyond them.
	/// </summary>
	public void AddSelectedGridCell(PZGameGridCell gridCell, bool select, int matchCount, bool overLimit)
	{
		if (gridCell == null || m_SelectedGridCells.Contains(gridCell))
		{
			return;
		}

		if (!overLimit && m_SelectCount > 0 && m_SelectedGridCells.Count >= m_SelectCount)
		{
			RemoveSelectedGridCell(m_SelectedGridCells[0], true);
		}

		m_SelectedGridCells.Add(gridCell);
		if (select)
		{
			gridCell.Select(matchCount);
			gridCell.SetHighlighted(true);
		}
		UpdateTally();
	}

	public void RemoveSelectedGridCell(PZGameGridCell gridCell, bool unselect)
	{
		if (gridCell == null || !m_SelectedGridCells.Remove(gridCell))
		{
			return;
		}
		if (unselect)
		{
			gridCell.Unselect();
			gridCell.SetHighlighted(false);
		}
		UpdateTally();
	}

	/// <summary>
	/// Picks the row of the cell (the oldest picked row gives way once all rows are picked).
	/// </summary>
	public void AddSelectedRow(PZGameGridCell gridCell)
	{
		if (gridCell == null)
		{
			return;
		}
		if (m_SelectCount > 0 && m_SelectedRows.Count >= m_SelectCount)
		{
			RemoveSelectedRow(m_SelectedRows[0]);
		}

		m_SelectedRows.Add(gridCell);
		PZGameBoard board = PZGameBoard.Instance;
		for (int column = 0; column < board.gridWidth; column++)
		{
			AddLineCell(board.GetGridCell(column, gridCell.gridRow));
		}
		UpdateTally();
	}

	public void RemoveSelectedRow(PZGameGridCell gridCell)
	{
		if (gridCell == null)
		{
			return;
		}
		m_SelectedRows.RemoveAll(delegate (PZGameGridCell c) { return c.gridRow == gridCell.gridRow; });
		foreach (PZGameGridCell cell in m_SelectedGridCells.ToArray())
		{
			if (cell.gridRow == gridCell.gridRow)
			{
				RemoveSelectedGridCell(cell, true);
			}
		}
		UpdateTally();
	}

	/// <summary>
	/// Picks the column of the cell (the oldest picked column gives way once all columns are picked).
	/// </summary>
	public void AddSelectedColumn(PZGameGridCell gridCell)
	{
		if (gridCell == null)
		{
			return;
		}
		if (m_SelectCount > 0 && m_SelectedColumns.Count >= m_SelectCount)
		{
			RemoveSelectedColumn(m_SelectedColumns[0]);
		}

		m_SelectedColumns.Add(gridCell);
		PZGameBoard board = PZGameBoard.Instance;
		for (int row = 0; row < board.gridHeight; row++)
		{
			AddLineCell(board.GetGridCell(gridCell.gridColumn, row));
		}
		UpdateTally();
	}

	public void RemoveSelectedColumn(PZGameGridCell gridCell)
	{
		if (gridCell == null)
		{
			return;
		}
		m_SelectedColumns.RemoveAll(delegate (PZGameGridCell c) { return c.gridColumn == gridCell.gridColumn; });
		foreach (PZGameGridCell cell in m_SelectedGridCells.ToArray())
		{
			if (cell.gridColumn == gridCell.gridColumn)
			{
				RemoveSelectedGridCell(cell, true);
			}
		}
		UpdateTally();
	}

	/// <summary>
	/// Picks the xSize by ySize area around the cell (moved inside the board where it would stick out),
	/// in place of any earlier pick.
	/// </summary>
	public void AddSelectedArea(PZGameGridCell gridCell, int xSize, int ySize)
	{
		if (gridCell == null)
		{
			return;
		}
		ClearSelectedGridCells();

		PZGameBoard board = PZGameBoard.Instance;
		xSize = Mathf.Clamp(xSize, 1, board.gridWidth);
		ySize = Mathf.Clamp(ySize, 1, board.gridHeight);
		int startColumn = Mathf.Clamp(gridCell.gridColumn - (xSize - 1) / 2, 0, board.gridWidth - xSize);
		int startRow = Mathf.Clamp(gridCell.gridRow - (ySize - 1) / 2, 0, board.gridHeight - ySize);
		for (int row = startRow; row < startRow + ySize; row++)
		{
			for (int column = startColumn; column < startColumn + xSize; column++)
			{
				AddLineCell(board.GetGridCell(column, row));
			}
		}
		UpdateTally();
	}

	/// <summary>
	/// Drops every pick and its highlight.
	/// </summary>
	public void ClearSelectedGridCells()
	{
		foreach (PZGameGridCell cell in m_SelectedGridCells)
		{
			if (cell != null)
			{
				cell.Unselect();
				cell.SetHighlighted(false);
			}
		}
		m_SelectedGridCells.Clear();
		m_SelectedRows.Clear();
		m_SelectedColumns.Clear();
		UpdateTally();
	}

	public void SetGemInfoTitle(string title)
	{
		UnityUtils.SetText(gemInfoTitleLabel, title);
	}

	public void SetGemInfoDesc(string description)
	{
		UnityUtils.SetText(gemInfoDescLabel, description);
	}

	/// <summary>
	/// Shows or hides the gem info, with the panel around it.
	/// </summary>
	public void ShowGemInfo(bool show)
	{
		m_GemInfoShown = show;
		UnityUtils.SetActive(gemInfoRoot, show);
		if (show)
		{
			UnityUtils.SetActive(panelRoot, true);
		}
		else if (m_ConfirmedCallback == null)
		{
			UnityUtils.SetActive(panelRoot, false);
		}
	}

	public void ShowConfirmButton(bool show, bool interactable)
	{
		if (confirmButton != null)
		{
			confirmButton.gameObject.SetActive(show);
			confirmButton.interactable = interactable;
		}
	}

	public void ShowClearButton(bool show)
	{
		if (clearButton != null)
		{
			clearButton.gameObject.SetActive(show);
		}
	}

	public void ShowTally(bool show)
	{
		UnityUtils.SetActive(tallyLabel != null ? tallyLabel.gameObject : null, show);
	}

	/// <summary>
	/// The confirm button closes the gem info when it is shown; otherwise it confirms the picks (at least
	/// one is needed), ends the picking and runs the ability's callback.
	/// </summary>
	private void OnConfirmClicked()
	{
		if (m_GemInfoShown)
		{
			Singleton<BattleHudController>.Instance.HideGemInfo();
			return;
		}
		if (m_ConfirmedCallback == null || m_SelectedGridCells.Count == 0)
		{
			return;
		}

		Action callback = m_ConfirmedCallback;
		m_ConfirmedCallback = null;
		if (PZGame.Instance != null)
		{
			PZGame.Instance.SelectGridCell(null, null);
		}
		callback();
		ClearSelectedGridCells();
	}

	private void AddLineCell(PZGameGridCell cell)
	{
		if (cell != null && cell.block != null)
		{
			AddSelectedGridCell(cell, true, -1, true);
		}
	}

	private void UpdateTally()
	{
		int picked = m_SelectedRows.Count > 0 ? m_SelectedRows.Count : (m_SelectedColumns.Count > 0 ? m_SelectedColumns.Count : m_SelectedGridCells.Count);
		if (tallyLabel != null)
		{
			tallyLabel.text = picked + "/" + m_SelectCount;
		}
		if (confirmButton != null && m_ConfirmedCallback != null)
		{
			confirmButton.interactable = m_SelectedGridCells.Count > 0;
		}
	}
}
